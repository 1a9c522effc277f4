/*
 * Checks what attaching the screen snap-in registers with the test host, and for which object
 * types and VisibleCases values the snap-in reports itself visible.
 */
using System;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.Framework;
using Siemens.Welrator.Hmi.Utah.GraphX.GraphXEditor;
using Siemens.Welrator.Hmi.Utah.Model;
using Xunit;

namespace Siemens.Welrator.Hmi.Utah.GraphX.Tests
{
    public class AttachTests
    {
        [Fact]
        public void AttachRegistersTypesOptionsAndHandlers()
        {
            using (var host = new TestHost())
            {
                // Attaching maps each of these six model types to the same snap-in instance in the
                // context's SnapIns.
                foreach (Type t in new[] { typeof(HmiScreen), typeof(HmiScreenItem), typeof(Curve), typeof(XYCurve), typeof(YValueAxis), typeof(TableColumn) })
                    Assert.Same(host.SnapIn, host.Context.SnapIns[t]);

                // Attach adds one option root, GraphicEditor, with one page for
                // GraphicEditorSettings shown by GraphicEditorSettingsOptions. Calling
                // DoPostAttach afterwards must not add a second root.
                var root = Assert.Single(host.Context.Options.Roots);
                Assert.Equal("GraphicEditor", root.Id);
                var page = Assert.Single(root.Children);
                Assert.Equal(typeof(GraphicEditorSettings), page.SettingsType);
                Assert.Equal(typeof(GraphicEditorSettingsOptions), page.PageType);
                TestHost.Call(host.SnapIn, "DoPostAttach");
                Assert.Single(host.Context.Options.Roots);

                // Each of these host events gets exactly one handler, and the global selection's
                // SelectionChanging event must have a subscriber.
                foreach (string name in new[] { "ObjectRenamed", "ObjectDeleted", "ProjectClosed", "DeviceSizeChanged", "ViewSelectedEvent" })
                    Assert.Equal(1, host.Context.Events[name].Targets.Count);
                Assert.NotNull(TestHost.Field(host.Context.Selection, "SelectionChanging"));
            }
        }

        [Fact]
        public void VisibleForScreensAndFolderContextMenusOnly()
        {
            var snapIn = new ScreenSnapIn();
            foreach (VisibleCases c in Enum.GetValues(typeof(VisibleCases)))
            {
                Assert.True(snapIn.IsVisible(TypeResolver.Screen, c));
                // Screens are visible in every VisibleCases value, folders only in the context
                // menu, and screen items in none.
                Assert.Equal(c == VisibleCases.ContextMenu, snapIn.IsVisible(TypeResolver.Folder, c));
                Assert.False(snapIn.IsVisible(TypeResolver.ScreenItem, c));
            }
        }
    }
}
