/*
 * Checks find and replace on an open screen: which text properties each item type offers, the
 * order of searchable items, and highlighting and replacing part of a text. It also checks when
 * the search list is rebuilt and when the search position is reset. Each test opens a screen with
 * four text items and drives the view through its IFindReplaceGeneral and IFindReplaceBase
 * interfaces.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using Siemens.Welrator.Hmi.Utah.Common.Services;
using Siemens.Welrator.Hmi.Utah.Example;
using Siemens.Welrator.Hmi.Utah.GraphX.Design;
using Siemens.Welrator.Hmi.Utah.Model;
using Xunit;

namespace Siemens.Welrator.Hmi.Utah.GraphX.Tests
{
    public class FindReplaceTests
    {
        /// <summary>
        /// Valve is the only item with two texts, TextOn and TextOff; the out parameter hands back
        /// Motor's model item so the replace result can be checked on the model.
        /// </summary>
        private static HmiScreen ScreenWithTexts(TestHost host, out HmiScreenItem motor)
        {
            var screen = new HmiScreen(host.Sample.Device, "Texts");
            motor = SampleProject.Item(screen, "Motor", typeof(ButtonView), 300, 100, 100, 40, "Text", "Motor on");
            SampleProject.Item(screen, "Pump", typeof(TextFieldView), 20, 110, 100, 40, "Text", "Pump");
            SampleProject.Item(screen, "Valve", typeof(SwitchButtonView), 150, 300, 100, 40, "TextOn", "open", "TextOff", "closed");
            SampleProject.Item(screen, "Fan", typeof(TextFieldView), 20, 300, 100, 40, "Text", "Fan");
            return screen;
        }

        /// <summary>
        /// Reads each search object's site name so the order can be compared as plain strings.
        /// </summary>
        private static string[] Names(object[] items) => items.Select(c => ((Component)c).Site.Name).ToArray();

        [Fact]
        public void FindAndReplaceTextsOnAScreen()
        {
            using (var host = new TestHost())
            {
                var view = host.Open(ScreenWithTexts(host, out HmiScreenItem motor));
                var general = (IFindReplaceGeneral)view;
                var replace = (IFindReplaceBase)view;

                // The property lists differ by type, and a type that is no screen item, such as
                // Guid, gives null.
                Assert.Equal(new[] { "HelpText", "ObjectName", "Text" }, general.GetPropertyNames(typeof(ButtonView)));
                Assert.Equal(new[] { "HelpText", "TextOff", "TextOn", "Text" }, general.GetPropertyNames(typeof(SwitchButtonView)));
                Assert.Null(general.GetPropertyNames(typeof(Guid)));
                Assert.Equal(4, general.TotalObjectCount);
                // The expected order matches reading the items row by row and left to right,
                // taking the numbers passed to SampleProject.Item as positions.
                Assert.Equal(new[] { "Pump", "Motor", "Fan", "Valve" }, Names(general.GetSearchObjects(-1, true)));
                // Forward from index 1 gives Motor onward, and backward gives the items up to and
                // including index 1; index 4 is past the last of the four items and gives null.
                Assert.Equal(new[] { "Motor", "Fan", "Valve" }, Names(general.GetSearchObjects(1, true)));
                Assert.Equal(new[] { "Pump", "Motor" }, Names(general.GetSearchObjects(1, false)));
                Assert.Null(general.GetSearchObjects(4, true));

                // Position (1, 2, 6) is object 1 (Motor), property 2 (Text in ButtonView's list)
                // and character 6; with length 2 it marks "on" in "Motor on" and selects Motor.
                replace.HighLightString(new SearchPosition(1, 2, 6), 2);
                var selection = (ISelectionService)view.DesignerHost.GetService(typeof(ISelectionService));
                Assert.Equal("Motor", ((Component)selection.PrimarySelection).Site.Name);
                SearchPosition start = replace.SearchStartPosition;
                Assert.Equal(new[] { 1, 2, 6 }, new[] { start.CurrentObjectIndex, start.CurrentPropertyIndex, start.CurrentStringPosition });

                // Replacing those two characters with "off" gives "Motor off" in both the designer
                // component and the model item.
                Assert.True(replace.ReplaceString(start, 2, "off"));
                Assert.Equal("Motor off", ((ButtonView)selection.PrimarySelection).Text);
                Assert.Equal("Motor off", motor["Text"]);
            }
        }

        [Fact]
        public void CommittedTransactionRebuildsTheSearchListAndCancelledDoesNot()
        {
            using (var host = new TestHost())
            {
                var view = host.Open(ScreenWithTexts(host, out _));
                int changes = 0;
                view.DataChanged += (s, e) => changes++;
                // The cancelled transaction is expected to raise no DataChanged and to leave the
                // count at 4.
                using (DesignerTransaction t = view.DesignerHost.CreateTransaction("add"))
                {
                    view.DesignerHost.CreateComponent(typeof(TextFieldView), "Added");
                    t.Cancel();
                }
                Assert.Equal(0, changes);
                Assert.Equal(4, ((IFindReplaceGeneral)view).TotalObjectCount);
                using (DesignerTransaction t = view.DesignerHost.CreateTransaction("add"))
                {
                    view.DesignerHost.CreateComponent(typeof(TextFieldView), "Added2");
                    t.Commit();
                }
                // The commit raises DataChanged once, and the expected 6 is the four items plus
                // both created components.
                Assert.Equal(1, changes);
                Assert.Equal(6, ((IFindReplaceGeneral)view).TotalObjectCount);
            }
        }

        [Fact]
        public void SelectingTheScreenAloneResetsThePosition()
        {
            using (var host = new TestHost())
            {
                var view = host.Open(ScreenWithTexts(host, out _));
                var replace = (IFindReplaceBase)view;
                replace.HighLightString(new SearchPosition(2, 1, 3), 1);
                var selection = (ISelectionService)view.DesignerHost.GetService(typeof(ISelectionService));
                // Replacing the selection with the root alone resets the object and property index
                // to -1.
                selection.SetSelectedComponents(new[] { view.DesignerHost.RootComponent }, SelectionTypes.Replace);
                Assert.Equal(-1, replace.SearchStartPosition.CurrentObjectIndex);
                Assert.Equal(-1, replace.SearchStartPosition.CurrentPropertyIndex);
            }
        }
    }
}
