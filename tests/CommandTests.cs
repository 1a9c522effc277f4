/*
 * Drives the screen snap-in through a TestHost and its sample project, and checks how commands
 * behave. Editing folders and objects opens or reuses documents and selects the matching
 * component. Close and replace commands close screens and empty the list of replaced screens.
 * Paste and replace UI states follow the focused view and what the clipboard holds. Numeric
 * command ids reach designer verbs. The Windows clipboard is shared outside the process, so the
 * tests that depend on it clear it or overwrite it before asserting.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Common.Utils.Serialization;
using Siemens.Welrator.Hmi.Utah.Framework;
using Siemens.Welrator.Hmi.Utah.Framework.Resources;
using Siemens.Welrator.Hmi.Utah.GraphX.Design;
using Siemens.Welrator.Hmi.Utah.GraphX.Design.Services;
using Siemens.Welrator.Hmi.Utah.GraphX.GraphXDevices;
using Siemens.Welrator.Hmi.Utah.GraphX.GraphXEditor;
using Siemens.Welrator.Hmi.Utah.Model;
using Siemens.Welrator.Hmi.Utah.ScreenNavigation;
using Xunit;

namespace Siemens.Welrator.Hmi.Utah.GraphX.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Reads a designer's primary selection and maps it back to its model object through the
        /// component's site. Gives null when nothing is selected or the selected component has no
        /// IUtahSite.
        /// </summary>
        private static IHmiObject Selected(IDesignerHost designer) =>
            ((((ISelectionService)designer.GetService(typeof(ISelectionService))).PrimarySelection as IComponent)?.Site as IUtahSite)?.HmiObject;

        [Fact]
        public void TemplatesFolderOpensTheDeviceTemplate()
        {
            using (var host = new TestHost())
            {
                // The template is given a device type and size that differ from the device's. The
                // later asserts then show that opening the templates folder overwrites both with
                // the sample device's values.
                host.Sample.Template.ScreenDeviceType = "Siemens.Welrator.Hmi.Utah.DeviceTypes.AnyDevice";
                host.Sample.Template.ScreenDeviceSize = new Size(320, 240);
                Assert.True(host.Edit(host.Sample.Templates));
                var page = (EditFrame)host.Context.Window.GetResource(host.Sample.Templates.Id.ToString(), typeof(ScreenSnapIn));
                Assert.Same(page.AssociatedView, host.SnapIn.Documents[host.Sample.Template.Id]);
                Assert.Equal(host.Sample.Device.DeviceType.FullName, host.Sample.Template.ScreenDeviceType);
                Assert.Equal(host.Sample.Device.ScreenSize, host.Sample.Template.ScreenDeviceSize);
                // Deselecting every tab first shows that a second edit finds the existing page and
                // selects it again, rather than opening another.
                host.Pages.SelectedIndex = -1;
                Assert.True(host.Edit(host.Sample.Templates));
                Assert.Same(page, host.Pages.SelectedTab);
                // A folder named Templates but of FolderTypes.Sub is not treated as the templates
                // folder. The edit is refused and no tab is added.
                Assert.False(host.Edit(new HmiFolder(host.Sample.Device, "Templates", FolderTypes.Sub)));
                Assert.Single(host.Pages.TabPages);
            }
        }

        [Fact]
        public void ObjectEditGoesToTheItem()
        {
            using (var host = new TestHost())
            {
                Assert.True(host.Edit(host.Sample.Trend));
                var start = (DocumentView)host.SnapIn.TopScreen;
                Assert.Same(host.Sample.Trend, Selected(start.DesignerHost));
                // AutoScrollPosition is negative once content is scrolled, so X < 0 shows that the
                // device view was scrolled horizontally while going to the trend.
                Assert.True(TestHost.DeviceView(start).AutoScrollPosition.X < 0);

                // Editing objects that are not top-level components selects a component of the
                // screen instead. The curve selects Trend, ModuleItem selects Module, and the
                // screen itself selects the designer's root component.
                host.Edit(host.Sample.Curve);
                Assert.Same(host.Sample.Trend, Selected(start.DesignerHost));
                host.Edit(host.Sample.ModuleItem);
                Assert.Same(host.Sample.Module, Selected(start.DesignerHost));
                host.Edit(host.Sample.Start);
                Assert.Same(start.DesignerHost.RootComponent, ((ISelectionService)start.DesignerHost.GetService(typeof(ISelectionService))).PrimarySelection);

                // DesignerHosts[1] is a second designer of the same document. Activating it makes
                // it the current DesignerHost, and editing Motor must switch back to the main
                // designer before selecting.
                IDesignerHost main = start.DesignerHost, overview = (IDesignerHost)start.DesignerHosts[1];
                overview.Activate();
                Assert.Same(overview, start.DesignerHost);
                host.Edit(host.Sample.Motor);
                Assert.Same(main, start.DesignerHost);
                Assert.Same(host.Sample.Motor, Selected(main));

                // Editing the navigation button opens the Details document. The button is selected
                // in the sub-screen designer of the NavigationControl on that screen, not in the
                // Details designer itself.
                Assert.True(host.Edit(host.Sample.NavigationButton));
                var details = (DocumentView)host.SnapIn.Documents[host.Sample.Details.Id];
                var navigation = details.DesignerHost.Container.Components.OfType<NavigationControl>().Single();
                Assert.Same(host.Sample.NavigationButton, Selected(navigation.SubScreenHost));
            }
        }

        [Fact]
        public void CloseCommandsCloseTheirScreens()
        {
            using (var host = new TestHost())
            {
                host.Open(host.Sample.Details);
                host.Open(host.Sample.Start);
                host.Command("CloseAllScreens");
                Assert.Equal(0, host.SnapIn.Documents.Count);

                host.Open(host.Sample.Details);
                host.Open(host.Sample.Start);
                // With Details marked as replaced, FinishImExport closes only that document and
                // empties the list. With the template marked as replaced, it then closes Start as
                // well, leaving no document open.
                host.Context.ScreenManager.ReplacedScreenHandles.Add(host.Sample.Details.Handle);
                host.Command("Project.FinishImExport");
                Assert.Equal(new[] { host.Sample.Start.Id }, host.SnapIn.Documents.Keys.Cast<Guid>());
                Assert.Empty(host.Context.ScreenManager.ReplacedScreenHandles);
                host.Context.ScreenManager.ReplacedScreenHandles.Add(host.Sample.Template.Handle);
                host.Command("Project.FinishImExport");
                Assert.Equal(0, host.SnapIn.Documents.Count);

                host.Open(host.Sample.Details);
                // With nothing in the clipboard format, Edit.Replace is not handled and Details
                // stays open. Once Details is copied, the command is handled, the document closes
                // and the replaced list ends empty.
                Clipboard.Clear();
                Assert.False(host.Command("Edit.Replace"));
                Assert.Equal(1, host.SnapIn.Documents.Count);
                FormatterService.CopyToClipboard(host.Sample.Details);
                Assert.True(host.Command("Edit.Replace"));
                Assert.Equal(0, host.SnapIn.Documents.Count);
                Assert.Empty(host.Context.ScreenManager.ReplacedScreenHandles);
            }
        }

        [Fact]
        public void PasteAndReplaceStatesFollowFocusAndClipboard()
        {
            using (var host = new TestHost())
            {
                var view = host.Open(host.Sample.Start);
                var command = new CommandResource(null, null);
                // With a non-screen view focused and Motor on the clipboard, both UI updates are
                // handled and disable the command. With Details on the clipboard, neither is
                // handled, so command.Enabled keeps the true set before.
                host.Context.Focus.ActiveView = new ProjectSnapIn();
                FormatterService.CopyToClipboard(host.Sample.Motor);
                Assert.True(host.Command("Edit.Replace.UpdateCommandUI", command));
                Assert.False(command.Enabled);
                command.Enabled = true;
                Assert.True(host.Command("Edit.Paste.UpdateCommandUI", command));
                Assert.False(command.Enabled);
                command.Enabled = true;
                FormatterService.CopyToClipboard(host.Sample.Details);
                Assert.False(host.Command("Edit.Replace.UpdateCommandUI", command));
                Assert.False(host.Command("Edit.Paste.UpdateCommandUI", command));
                Assert.True(command.Enabled);

                // Once the screen view has focus, paste is enabled for Motor but not for the
                // Details screen, and only while a main project exists.
                host.Context.Focus.ActiveView = view;
                Assert.True(host.Command("Edit.Paste.UpdateCommandUI", command));
                Assert.False(command.Enabled);
                FormatterService.CopyToClipboard(host.Sample.Motor);
                Assert.True(host.Command("Edit.Paste.UpdateCommandUI", command));
                Assert.True(command.Enabled);
                host.Context.Projects.MainProject = null;
                host.Command("Edit.Paste.UpdateCommandUI", command);
                Assert.False(command.Enabled);
                // Clears the clipboard so the copied ids do not reach later tests.
                Clipboard.Clear();
            }
        }

        [Fact]
        public void NumericCommandsInvokeDesignerVerbs()
        {
            using (var host = new TestHost())
            {
                // Reads the context menu service out of the snap-in's UserInputResources through
                // its auto-property backing field, so a verb can be registered on it directly.
                var menu = (UtahContextMenuService)TestHost.Field(TestHost.Field(host.SnapIn, "UserInputResources"), "<ContextMenuService>k__BackingField");
                int invoked = 0;
                menu.AddVerb(new DesignerVerb("Align", (s, e) => invoked++, new CommandID(Guid.NewGuid(), 4711)));
                // A command id of 4711 runs the verb registered with CommandID number 4711, and
                // its UpdateCommandUI is handled. The ids 4712, 0 and View.Unknown are not
                // handled, and the counter shows the verb ran exactly once.
                Assert.True(host.Command("4711", new CommandResource(null, Guid.NewGuid())));
                Assert.Equal(1, invoked);
                Assert.True(host.Command("4711.UpdateCommandUI"));
                Assert.False(host.Command("4712.UpdateCommandUI"));
                Assert.False(host.Command("4712"));
                Assert.False(host.Command("0"));
                Assert.False(host.Command("View.Unknown"));
                Assert.Equal(1, invoked);
            }
        }
    }
}
