// Plays the native designer program's part for 002: stores an LCD graph, range marker and screen array
// and reads them back at two archive versions, opens the designer dialog on 005's example template and
// ends it with Cancel, ends the template selector with Create, and maps two colours through
// WarningLEDDesignerToColor.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using ValviDor.Windows.Forms.LCDDash;

/// <summary>
/// Main runs the scenarios in a fixed order, and the pointer helpers below read back exactly the
/// field offsets that Serialization writes, so a changed offset must be changed in both places.
/// </summary>
internal static unsafe class Program
{
    /// <summary>
    /// The template folder is found under the program's base directory, not the working directory,
    /// so the templates must sit beside the built program.
    /// </summary>
    private static readonly string TemplateFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template");

    private static readonly string ImageFolder = Path.Combine(TemplateFolder, "Images");

    [STAThread]
    private static void Main()
    {
        // Serialization leaves Module1.g_uVersion at 60, the last version its load loop sets, and
        // the dialogs that follow run with it unchanged.
        Serialization(Path.Combine(Path.GetTempPath(), "Part002.Example.lcd"));
        Console.WriteLine("designer dialog: " + DesignerDialog());
        Console.WriteLine("template selector: " + TemplateSelectorDialog());
        Console.WriteLine("WarningLEDDesignerToColor: " + Module1.WarningLEDDesignerToColor(null, 0xFF00FF).Name + "/" + Module1.WarningLEDDesignerToColor(null, 0xFFFF00).Name);
    }

    /// <summary>
    /// The text is encoded as ASCII with a trailing zero so that StringAssign, which measures with
    /// lstrlenA, finds its end; the fixed block pins the bytes only while StringAssign copies them.
    /// </summary>
    private static void SetText(void* str, string text)
    {
        fixed (byte* p = Encoding.ASCII.GetBytes(text + "\0"))
        {
            Module1.StringAssign((ATL.at*)str, (sbyte*)p);
        }
    }

    /// <summary>
    /// The string is read with its stored length, so it needs no terminator; the quotes make an
    /// empty string visible in the printed lines and in the equality checks.
    /// </summary>
    private static string Text(nint str) => "'" + Marshal.PtrToStringAnsi((IntPtr)Module1.GetString((ATL.ax*)str), Module1.GetLength((ATL.ax*)str)) + "'";

    /// <summary>
    /// The version checks compare these joined lines, so a graph field left out here is never
    /// checked after loading.
    /// </summary>
    private static string Graph(nint g) => string.Join(" ", *(uint*)(g + 4), Text(g + 8), Text(g + 12), Text(g + 16),
        Text(g + 20), Text(g + 24), *(int*)(g + 28), *(uint*)(g + 32), *(float*)(g + 36), *(float*)(g + 40));

    private static string Marker(nint m) => string.Join(" ", *(uint*)(m + 4), *(int*)(m + 8), *(float*)(m + 12), *(float*)(m + 16));

    /// <summary>
    /// Offset +8 is printed though Serialization never writes it, so it shows the value the screen
    /// array's constructor leaves there.
    /// </summary>
    private static string Screens(nint s) => string.Join(" ", *(int*)(s + 8), *(int*)(s + 20), *(int*)(s + 24), *(int*)(s + 28),
        *(int*)(s + 32), *(int*)(s + 36), *(int*)(s + 40), Text(s + 44), *(short*)(s + 48), *(int*)(s + 52), *(byte*)(s + 56));

    private static CLCDScreenArray* NewScreenArray()
    {
        // The 60-byte block covers the last field used, the byte at +56.
        CLCDScreenArray* screens = (CLCDScreenArray*)Module1.@new(60);
        Module1.ConstructScreenArray(screens);
        return screens;
    }

    private static void Serialization(string file)
    {
        CLCDGraph* graph = (CLCDGraph*)Module1.CreateGraph();
        nint g = (nint)graph;
        *(uint*)(g + 4) = 3;
        // Each string slot starts zeroed in the new graph, so SetText gives it a fresh
        // string-table entry.
        SetText((void*)(g + 8), "Oil pressure");
        SetText((void*)(g + 12), "OilP");
        SetText((void*)(g + 16), "kPa");
        SetText((void*)(g + 20), "0.0");
        SetText((void*)(g + 24), "Engine");
        *(int*)(g + 28) = -12;
        *(uint*)(g + 32) = 0x00FF8000;
        *(float*)(g + 36) = 25.5f;
        *(float*)(g + 40) = 680f;
        CLCDRangeMarker* marker = (CLCDRangeMarker*)Module1.CreateRangeMarker();
        nint m = (nint)marker;
        *(uint*)(m + 4) = 0x000000FF;
        *(int*)(m + 8) = 2;
        *(float*)(m + 12) = 550f;
        *(float*)(m + 16) = 700f;
        CLCDScreenArray* screens = NewScreenArray();
        nint s = (nint)screens;
        *(int*)(s + 20) = 4;
        *(int*)(s + 24) = 1;
        *(int*)(s + 28) = 65;
        *(int*)(s + 32) = 40;
        *(int*)(s + 36) = 12;
        *(int*)(s + 40) = 0;
        SetText((void*)(s + 44), "Qualifying");
        *(short*)(s + 48) = 30;
        *(int*)(s + 52) = 3;
        *(byte*)(s + 56) = 7;
        Console.WriteLine("stored graph:   " + Graph(g));
        Console.WriteLine("stored marker:  " + Marker(m));
        Console.WriteLine("stored screens: " + Screens(s));

        // The positions where each object starts, so that an older-version load can begin at each one.
        long[] starts = new long[3];
        using (FileStream stream = File.Create(file))
        {
            // All three objects are stored through one archive, back to back, in the order they
            // are loaded below.
            CArchive ar = new CArchive(stream, CArchive.store);
            Module1.SerializeGraph(graph, &ar);
            // The archive writes straight to the stream without buffering, so Position here is
            // exactly where the range marker begins.
            starts[1] = stream.Position;
            Module1.SerializeRangeMarker(marker, &ar);
            starts[2] = stream.Position;
            Module1.SerializeScreenArray(screens, &ar);
            ar.Close();
        }

        // The version is set before each pass because the load reads it; for example 91 prints
        // "(equal)" for the graph only if every stored field comes back.
        foreach (uint version in new uint[] { 91, 60 })
        {
            Module1.g_uVersion = version;
            // New objects are made for each pass, so values loaded at 91 cannot carry over into
            // the pass at 60.
            CLCDGraph* graph2 = (CLCDGraph*)Module1.CreateGraph();
            CLCDRangeMarker* marker2 = (CLCDRangeMarker*)Module1.CreateRangeMarker();
            CLCDScreenArray* screens2 = NewScreenArray();
            using (FileStream stream = File.OpenRead(file))
            {
                CArchive ar = new CArchive(stream, CArchive.load);
                Module1.SerializeGraph(graph2, &ar);
                // Seeking to the recorded start keeps each object aligned even when an older
                // version reads fewer bytes of the object before it.
                stream.Position = starts[1];
                Module1.SerializeRangeMarker(marker2, &ar);
                stream.Position = starts[2];
                Module1.SerializeScreenArray(screens2, &ar);
                ar.Close();
            }

            Console.WriteLine($"version {version} graph:   " + Graph((nint)graph2) + (Graph((nint)graph2) == Graph(g) ? " (equal)" : " (older file: later fields keep their defaults)"));
            Console.WriteLine($"version {version} marker:  " + Marker((nint)marker2) + (Marker((nint)marker2) == Marker(m) ? " (equal)" : ""));
            Console.WriteLine($"version {version} screens: " + Screens((nint)screens2) + (Screens((nint)screens2) == Screens(s) ? " (equal)" : " (older file: later fields keep their defaults)"));
        }
    }

    /// <summary>The designer form block: the dialog, the gcroots of the designer (+264), proxy (+272) and template (+276).</summary>
    private static int DesignerDialog()
    {
        // The 280-byte block holds the dialog and the three handle slots, the last one 4 bytes at
        // +276.
        CLCDDesignerForm* form = (CLCDDesignerForm*)Module1.@new(280);
        nint f = (nint)form;
        // The three handle slots are set up before SetTemplate and DoModal use them.
        Module1.InitDesignerHandle((fs*)(f + 264));
        Module1.InitDesignerProxyHandle((fv*)(f + 272));
        Module1.InitTemplateHandle((fu*)(f + 276));
        Template template = new Template();
        // First throws if the template folder holds no XML file.
        template.ReadTemplate(ImageFolder, Directory.GetFiles(TemplateFolder, "*.xml").First());
        Module1.SetTemplate((fu*)(f + 276), template);
        // A Windows Forms timer ticks on the dialog's thread inside its modal loop; stopping it
        // first means Cancel is pressed only once.
        Timer timer = new Timer { Interval = 500 };
        timer.Tick += (sender, e) =>
        {
            timer.Stop();
            Console.WriteLine("designer editing: " + Module1.GetDesigner((fs*)(f + 264)).Template.Name);
            Module1.GetDesigner((fs*)(f + 264)).uxCancel.PerformClick();
        };
        timer.Start();
        return Module1.DoModal<CLCDDesignerForm>(form, &Module1.DesignerFormOnInitDialog);
    }

    /// <summary>The selector form block: the gcroots of the selector (+264) and of the chosen template (+276).</summary>
    private static int TemplateSelectorDialog()
    {
        CTemplateSelectorForm* form = (CTemplateSelectorForm*)Module1.@new(280);
        nint f = (nint)form;
        *(int*)(f + 264) = (int)(IntPtr)GCHandle.Alloc(null);
        Module1.InitTemplateHandle((fu*)(f + 276));
        int result = Module1.DoModal<CTemplateSelectorForm>(form, &SelectorOnInitDialog);
        // The null-conditional operator prints an empty name when no template was chosen.
        Console.WriteLine("selected template: " + Module1.GetTemplate((fu*)(f + 276))?.Name);
        return result;
    }

    /// <summary>
    /// CTemplateSelectorForm::OnInitDialog: Create and Close go to TemplateSelectorFormOnCreateClick and
    /// TemplateSelectorFormOnCloseClick; the templates are loaded.
    /// </summary>
    private static int SelectorOnInitDialog(CTemplateSelectorForm* form)
    {
        Module1.WinFormsDialogOnInitDialog<TemplateSelector>(form);
        nint f = (nint)form;
        TemplateSelector selector = Module1.GetTemplateSelector((hu*)(f + 264));
        // The handlers capture the block's address as an integer and cast it back when they run.
        selector.uxCreate.Click += (sender, e) => Module1.TemplateSelectorFormOnCreateClick((CTemplateSelectorForm*)f, sender, e);
        selector.uxClose.Click += (sender, e) => Module1.TemplateSelectorFormOnCloseClick((CTemplateSelectorForm*)f, sender, e);
        selector.LoadTemplates(ImageFolder, TemplateFolder);

        // Picks the first template once it is listed and presses Create.
        ListView list = selector.Controls.OfType<ListView>().First();
        // The timer polls every 200 ms and presses Create only once the list has at least one
        // item.
        Timer timer = new Timer { Interval = 200 };
        timer.Tick += (sender, e) =>
        {
            if (list.Items.Count > 0)
            {
                timer.Stop();
                list.Items[0].Selected = true;
                selector.uxCreate.PerformClick();
            }
        };
        timer.Start();
        // As with MFC's OnInitDialog, returning nonzero leaves focus to the default handling.
        return 1;
    }
}
