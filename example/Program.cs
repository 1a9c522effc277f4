/*
 * Builds a demo project in memory and opens it in the screen editor inside the host window.
 * SampleProject's constructor creates each object under its parent in turn: the device, the
 * template folder and its template, the overview screen, then the screens folder with Start and
 * Details and their items. Objects a caller may need are kept as properties. Main creates the host
 * context, builds the project in it, attaches the ScreenSnapIn, sends it one object-edit command
 * for each screen to open, and runs the window; closing the window detaches the snap-in.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Siemens.Welrator.Hmi.Utah.Common.Base;
using Siemens.Welrator.Hmi.Utah.DeviceTypes;
using Siemens.Welrator.Hmi.Utah.Framework;
using Siemens.Welrator.Hmi.Utah.GraphX;
using Siemens.Welrator.Hmi.Utah.GraphX.Design;
using Siemens.Welrator.Hmi.Utah.Model;
using Siemens.Welrator.Hmi.Utah.Modules.ScreenModules;
using Siemens.Welrator.Hmi.Utah.ScreenNavigation;

namespace Siemens.Welrator.Hmi.Utah.Example
{
    /// <summary>A small project: one device whose screen is larger than the window, its template,
    /// its overview picture and two screens with items.</summary>
    public class SampleProject
    {
        public SampleProject(HostContext context)
        {
            Project = new HmiProject(context, "Demo");
            Device = new HmiDevice(Project, "HMI_1", typeof(PanelPc), new Size(1024, 768));
            Templates = new HmiFolder(Device, "Templates", FolderTypes.TopLevel);
            // isTemplate marks this screen as the device's template, so the F1 softkey added next
            // belongs to the template and not to any screen.
            Template = new HmiScreen(Templates, "Template_1", isTemplate: true);
            Item(Template, "F1", typeof(SoftkeyView), 10, 700, 80, 40, "Text", "F1");
            // Screens is a sub folder of the device, while Templates above is a top-level folder.
            var screens = new HmiFolder(Device, "Screens", FolderTypes.Sub);
            // The overview picture sits directly under the device, in no folder, and isOverView is
            // what marks it as the overview.
            Overview = new HmiScreen(Device, "Overview", isOverView: true);
            Item(Overview, "Plant", typeof(TextFieldView), 20, 20, 300, 60, "Text", "Plant overview");

            Start = new HmiScreen(screens, "Start");
            // After the bounds, property names and values alternate, so Motor gets Text, HelpText
            // and ObjectName.
            Motor = Item(Start, "Motor", typeof(ButtonView), 40, 40, 160, 50, "Text", "Motor on", "HelpText", "Starts the motor", "ObjectName", "Motor 1");
            Title = Item(Start, "Title", typeof(TextFieldView), 240, 50, 300, 40, "Text", "Welcome");
            // A switch button is given TextOn and TextOff instead of Text.
            Pump = Item(Start, "Pump", typeof(SwitchButtonView), 40, 160, 200, 50, "TextOn", "Pump on", "TextOff", "Pump off");
            // No texts are passed, so none of this softkey's properties are set here.
            Softkey = Item(Start, "Softkey_1", typeof(SoftkeyView), 40, 700, 80, 40);
            Trend = Item(Start, "Trend", typeof(TextFieldView), 600, 300, 300, 200, "Text", "Trend");
            // The curve's parent is the Trend item, not the screen.
            Curve = new Curve(Trend, "Curve_1");
            Module = Item(Start, "Module", typeof(ScreenModuleView), 600, 40, 300, 200, "Text", "Module");
            // Valve's parent is the Module item rather than the screen, which nests it inside the
            // module.
            ModuleItem = Item(Module, "Valve", typeof(TextFieldView), 20, 20, 120, 40, "Text", "Valve open");

            Details = new HmiScreen(screens, "Details");
            Item(Details, "Info", typeof(TextFieldView), 40, 40, 300, 40, "Text", "Motor details");
            Item(Details, "Back", typeof(ButtonView), 40, 120, 160, 50, "Text", "Back", "HelpText", "Back to start");
            Navigation = Item(Details, "NavigationControl_1", typeof(NavigationControl), 40, 300, 400, 80);
            NavigationButton = Item(Navigation, "ToStart", typeof(NavigationButton), 10, 10, 120, 40, "Text", "Start");
            // Creates a navigation node for the Details screen in the project and stores that
            // node's handle on the button under ScreenNodeHandle.
            NavigationButton["ScreenNodeHandle"] = new ScreenNavNode(Project, "Node_Details", Details).Handle;
        }

        /// <summary>
        /// Only objects a caller may need later are kept; the others, such as F1 or Info, exist
        /// only as children of their parents.
        /// </summary>
        public HmiProject Project { get; }
        public HmiDevice Device { get; }
        public HmiFolder Templates { get; }
        public HmiScreen Template { get; }
        public HmiScreen Overview { get; }
        public HmiScreen Start { get; }
        public HmiScreen Details { get; }
        public HmiScreenItem Motor { get; }
        public HmiScreenItem Title { get; }
        public HmiScreenItem Pump { get; }
        public HmiScreenItem Softkey { get; }
        public HmiScreenItem Trend { get; }
        public Curve Curve { get; }
        public HmiScreenItem Module { get; }
        public HmiScreenItem ModuleItem { get; }
        public HmiScreenItem Navigation { get; }
        public HmiScreenItem NavigationButton { get; }

        /// <summary>Adds an item; texts are given as pairs of property name and value.</summary>
        public static HmiScreenItem Item(HmiObject parent, string name, Type view, int x, int y, int width, int height, params string[] texts)
        {
            var item = new HmiScreenItem(parent, name, view, new Rectangle(x, y, width, height));
            // Arguments are read two at a time. With an odd count the last name has no value and
            // is skipped: for example, three strings set one property and ignore the third.
            for (int i = 0; i + 1 < texts.Length; i += 2)
                item[texts[i]] = texts[i + 1];
            return item;
        }
    }

    /// <summary>Does the host's part: builds the project, attaches the snap-in, opens the screens
    /// named on the command line (or the first one) and runs the host window.</summary>
    public static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread, for example for the
        /// clipboard and drag and drop.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var context = new HostContext();
            // The project is built in the same context the snap-in is attached to next.
            var sample = new SampleProject(context);
            var snapIn = new ScreenSnapIn();
            snapIn.Attach(context);
            // With no arguments only Start opens. Otherwise each argument is matched exactly
            // against screen names, and First throws InvalidOperationException for a name no
            // screen has; because Select is lazy, this happens inside the loop below. For example,
            // "Details Start" opens Details, then Start.
            var screens = args.Length == 0 ? new[] { sample.Start } : args.Select(name => sample.Project.Objects.OfType<HmiScreen>().First(s => s.Name == name));
            foreach (HmiScreen screen in screens)
                ((ICommandTarget)snapIn).OnCommand(null, new ObjectEditCommandArgs(screen));
            // Passes false as canCloseQuery; the result of Detach is not checked, so the window
            // closes whatever it returns.
            context.Window.FormClosing += (s, e) => snapIn.Detach(false);
            // Runs the message loop until the host window closes.
            Application.Run(context.Window);
        }
    }
}
