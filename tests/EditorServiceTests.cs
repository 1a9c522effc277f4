/*
 * Checks the editing services the screen snap-in gives its designers and the host. These are the
 * one selection service shared by all designers of a view, the host-wide selection with nested
 * sub-screen items, toolbox item states per device, option updates for open screens, and the menu,
 * frame and context-menu helpers of IScreenSnapin. The tests read services from a view's
 * ServiceProvider, from single designers and from the host context. They then compare what each of
 * them reports after a change made through another.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Framework.Resources;
using Siemens.Welrator.Hmi.Utah.GraphX.Design;
using Siemens.Welrator.Hmi.Utah.GraphX.Design.Services;
using Siemens.Welrator.Hmi.Utah.GraphX.GraphXDevices;
using Siemens.Welrator.Hmi.Utah.GraphX.GraphXEditor;
using Siemens.Welrator.Hmi.Utah.Library;
using Siemens.Welrator.Hmi.Utah.Framework;
using Siemens.Welrator.Hmi.Utah.ScreenNavigation;
using Xunit;

namespace Siemens.Welrator.Hmi.Utah.GraphX.Tests
{
    public class EditorServiceTests
    {
        /// <summary>
        /// Reads the selection service from a view's provider or from a single designer host.
        /// </summary>
        private static ISelectionService Selection(IServiceProvider provider) => (ISelectionService)provider.GetService(typeof(ISelectionService));

        [Fact]
        public void ScreenDesignersShareOneSelectionService()
        {
            using (var host = new TestHost())
            {
                var view = host.Open(host.Sample.Start);
                IServiceProvider provider = ((IView)view).ServiceProvider;
                // Every call to the view's provider is expected to return the same
                // SpecialSelectionService instance.
                ISelectionService shared = Selection(provider);
                Assert.IsType<SpecialSelectionService>(shared);
                Assert.Same(shared, Selection(provider));
                // Two designers of one view are needed to show that the shared service follows
                // whichever designer is active.
                IDesignerHost main = view.DesignerHost, overview = (IDesignerHost)view.DesignerHosts[1];
                IComponent motor = main.Container.Components.Cast<IComponent>().Single(c => (c.Site as IUtahSite)?.HmiObject == host.Sample.Motor);
                shared.SetSelectedComponents(new[] { motor });
                // Selecting through the shared service is seen by the main designer's own
                // selection service, so both read one selection.
                Assert.Same(motor, Selection(main).PrimarySelection);

                int changing = 0, changed = 0;
                // The counters show whether switching designers raises the shared service's
                // selection events.
                shared.SelectionChanging += (s, e) => changing++;
                shared.SelectionChanged += (s, e) => changed++;
                // Activating the overview designer clears the main designer's selection and makes
                // the overview the designer the view's provider reports.
                overview.Activate();
                Assert.False(Selection(main).GetComponentSelected(motor));
                Assert.True(changing > 0 && changed > 0);
                Assert.Same(overview, provider.GetService(typeof(IDesignerHost)));
                // Any component except the root serves as the overview item to select.
                IComponent plant = overview.Container.Components.Cast<IComponent>().First(c => c != overview.RootComponent);
                shared.SetSelectedComponents(new[] { plant });
                Assert.Same(plant, Selection(overview).PrimarySelection);

                // Opening another screen is expected to leave the active designer and the
                // selection of Start's view unchanged.
                host.Open(host.Sample.Details);
                Assert.Same(overview, provider.GetService(typeof(IDesignerHost)));
                Assert.Same(plant, shared.PrimarySelection);

                ((IView)view).Close();
                // The counters are reset after the close so that only events raised by the
                // activation below are counted, and none are expected once the view is closed.
                changing = changed = 0;
                main.Activate();
                Assert.Equal(0, changing + changed);
            }
        }

        [Fact]
        public void MixedGlobalSelectionKeepsTheSubScreenItems()
        {
            using (var host = new TestHost())
            {
                var details = host.Open(host.Sample.Details);
                IComponent button = details.DesignerHost.Container.Components.OfType<NavigationControl>().Single().SubScreenHost.Container.Components.OfType<NavigationButton>().Single();
                IComponent root = details.DesignerHost.RootComponent;
                // Selecting the Details root together with a button nested in a
                // NavigationControl's sub-screen keeps only the button, while the root alone stays
                // selected.
                host.Context.Selection.SetSelectedComponents(new[] { root, button });
                Assert.Equal(new[] { button }, host.Context.Selection.GetSelectedComponents().Cast<IComponent>());
                host.Context.Selection.SetSelectedComponents(new[] { root });
                Assert.Equal(new[] { root }, host.Context.Selection.GetSelectedComponents().Cast<IComponent>());
            }
        }

        [Fact]
        public void ToolboxEnablesTheDevicesComponents()
        {
            using (var host = new TestHost())
            {
                var items = new[] { new ToolboxDataItem("Button"), new ToolboxDataItem("Softkey"), new ToolboxDataItem("Chart") };
                var toolbox = (IToolboxUserDynamic)host.SnapIn;
                // On Start only Button is enabled; on the template Softkey is enabled as well, and
                // Chart is disabled on both.
                toolbox.SetToolboxItemsState(items, host.Open(host.Sample.Start));
                Assert.Equal(new[] { ToolboxItemState.Enable, ToolboxItemState.Disable, ToolboxItemState.Disable }, items.Select(i => i.State).ToArray());
                // Editing the Templates object opens the template, whose view is then looked up by
                // the template's Id.
                host.Edit(host.Sample.Templates);
                toolbox.SetToolboxItemsState(items, (IView)host.SnapIn.Documents[host.Sample.Template.Id]);
                Assert.Equal(new[] { ToolboxItemState.Enable, ToolboxItemState.Enable, ToolboxItemState.Disable }, items.Select(i => i.State).ToArray());

                ((ILibraryItemCallback)host.SnapIn).CustomizeLibraryItem(items[2]);
                // CustomizeLibraryItem is expected to record the item in ToolBoxUser.UpdatedItems.
                Assert.Contains(items[2], ToolBoxUser.UpdatedItems);
            }
        }

        /// <summary>
        /// Collects GridSize from the root ScreenView of every designer of a view, one entry per
        /// designer.
        /// </summary>
        private static int[] GridSizes(DocumentView view) =>
            view.DesignerHosts.Cast<IDesignerHost>().Select(d => ((ScreenView)d.RootComponent).GridSize).ToArray();

        [Fact]
        public void ChangedOptionsReachEveryOpenScreen()
        {
            using (var host = new TestHost())
            {
                var start = host.Open(host.Sample.Start);
                // The option is set after Start is open, so only screens opened later read it at
                // once.
                host.Context.Options.Values["GridSize"] = 8;
                var details = host.Open(host.Sample.Details);
                Assert.Equal(new[] { 8, 8 }, GridSizes(details));
                Assert.Equal(new[] { 0, 0 }, GridSizes(start));
                ((IUpdateScreenOptions)host.SnapIn).UpdateOptions();
                // UpdateOptions pushes the current options to the screens that were already open.
                Assert.Equal(new[] { 8, 8 }, GridSizes(start));
            }
        }

        [Fact]
        public void EditorServicesForTheHost()
        {
            using (var host = new TestHost())
            {
                var editor = (IScreenSnapin)host.SnapIn;
                var commands = (CommandUI)TestHost.Field(host.SnapIn, "UserInputResources");
                IDesignerHost designer = new DesignerHostCtl(host.Context).DesignerHost;
                // Calling this twice on one designer checks that a repeat call is accepted and
                // still leaves the snap-in's context menu service as the IMenuCommandService.
                editor.AddMenuCommandService(designer);
                editor.AddMenuCommandService(designer);
                Assert.Same(commands.ContextMenuService, designer.GetService(typeof(IMenuCommandService)));
                // This sets AskUserOnDragDrop on the snap-in's CommandUI, which the test reads by
                // reflection.
                editor.AskUserWhenDragDroppingOnScreen();
                Assert.True(commands.AskUserOnDragDrop);

                var start = host.Open(host.Sample.Start);
                var details = host.Open(host.Sample.Details);
                // GetTopFrameWithScreen gives the frame of the active view whether the focus holds
                // the DocumentView or its frame, and null when the focus holds a view of another
                // snap-in type.
                host.Context.Focus.ActiveView = start;
                Assert.Same(start.Frame, editor.GetTopFrameWithScreen());
                host.Context.Focus.ActiveView = (IView)details.Frame;
                Assert.Same(details.Frame, editor.GetTopFrameWithScreen());
                host.Context.Focus.ActiveView = new ProjectSnapIn();
                Assert.Null(editor.GetTopFrameWithScreen());

                // The position given to ShowContextMenu is what GetPositionOfContextMenu reports
                // afterwards.
                commands.ContextMenuService.ShowContextMenu(new CommandID(Guid.NewGuid(), 1), 30, 40);
                Assert.Equal(new System.Drawing.Point(30, 40), editor.GetPositionOfContextMenu());
                // Both lists are sorted by hash code so the check does not depend on the order of
                // the open frames.
                Assert.Equal(new[] { start.DesignerHost.RootComponent, details.DesignerHost.RootComponent }.OrderBy(r => r.GetHashCode()),
                    editor.GetAllScreenViewsInOpenedFrames().Cast<object>().OrderBy(r => r.GetHashCode()));
            }
        }
    }
}
