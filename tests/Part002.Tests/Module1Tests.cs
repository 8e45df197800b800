/*
 * Runs Module1's code with the test taking the native program's part. The test allocates objects
 * with Module1.@new and fills their fields at fixed byte offsets. Serialization is driven through
 * a CArchive over a MemoryStream, and dialogs through DoModal, with a timer pressing their
 * buttons. Serialization tests store a document, load it into fresh objects at a chosen
 * g_uVersion, and compare fields or bytes. Dialog tests prepare the gcroot slots at +264 to +276
 * of a 280-byte block before DoModal, because WinFormsDialogOnInitDialog sets the Target of a
 * handle that must already be in the slot at +264.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using ValviDor.Windows.Forms.LCDDash;
using Xunit;

/// <summary>Module1's runnable jobs, with the test playing the native designer program's part.</summary>
public unsafe class Module1Tests
{
    private static void SetText(nint str, string text)
    {
        // Copies the text plus a terminating zero into a pinned buffer, giving StringAssign a
        // null-terminated ANSI string. The buffer is only valid inside fixed, so the test relies
        // on StringAssign copying it.
        fixed (byte* p = Encoding.ASCII.GetBytes(text + "\0"))
        {
            Module1.StringAssign((ATL.at*)str, (sbyte*)p);
        }
    }

    /// <summary>
    /// Reads exactly GetLength characters from the buffer, so an empty string gives "" and no
    /// terminator is needed.
    /// </summary>
    private static string Text(nint str) => Marshal.PtrToStringAnsi((IntPtr)Module1.GetString((ATL.ax*)str), Module1.GetLength((ATL.ax*)str));

    private static CLCDScreenArray* NewScreenArray()
    {
        // ConstructScreenArray writes the default fields into this raw 60-byte block.
        CLCDScreenArray* screens = (CLCDScreenArray*)Module1.@new(60);
        Module1.ConstructScreenArray(screens);
        return screens;
    }

    private static byte[] Store(Action<IntPtr> serialize)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            // The archive lives in this stack frame and is passed by address, so serialize must
            // not keep the pointer. Close flushes buffered bytes before ToArray reads the stream.
            CArchive ar = new CArchive(stream, CArchive.store);
            serialize((IntPtr)(&ar));
            ar.Close();
            return stream.ToArray();
        }
    }

    private static void Load(byte[] file, uint version, Action<IntPtr> serialize)
    {
        // g_uVersion is a global that the Serialize functions check while loading, so it must be
        // set before reading. It stays set for any later call.
        Module1.g_uVersion = version;
        using (MemoryStream stream = new MemoryStream(file))
        {
            CArchive ar = new CArchive(stream, CArchive.load);
            serialize((IntPtr)(&ar));
            ar.Close();
        }
    }

    [Fact]
    public void GraphRangeMarkerAndScreenArrayRoundTripByteForByte()
    {
        // Three objects go one after another into a single archive, as a document would store
        // them.
        nint g = (nint)Module1.CreateGraph(), m = (nint)Module1.CreateRangeMarker(), s = (nint)NewScreenArray();
        *(uint*)(g + 4) = 7;
        SetText(g + 8, "Water");
        // 300 characters is more than a one-byte length can count, so the longer length form gets
        // exercised.
        SetText(g + 16, new string('x', 300));
        SetText(g + 20, "second");
        SetText(g + 24, "first");
        *(int*)(g + 28) = -3;
        *(float*)(g + 40) = 2.5f;
        *(int*)(m + 8) = 5;
        *(float*)(m + 16) = 99.5f;
        *(int*)(s + 36) = 12;
        SetText(s + 44, "Race");
        *(byte*)(s + 56) = 200;
        // One delegate serves both directions, because each Serialize function reads or writes
        // according to the archive's mode.
        Action<IntPtr> document = ar =>
        {
            Module1.SerializeGraph((CLCDGraph*)g, (CArchive*)ar);
            Module1.SerializeRangeMarker((CLCDRangeMarker*)m, (CArchive*)ar);
            Module1.SerializeScreenArray((CLCDScreenArray*)s, (CArchive*)ar);
        };
        byte[] file = Store(document);

        // Fresh objects, so any field that loading skips keeps its constructor default and fails
        // the comparison below.
        g = (nint)Module1.CreateGraph();
        m = (nint)Module1.CreateRangeMarker();
        s = (nint)NewScreenArray();
        Load(file, 91, document);

        // Storing the loaded objects gives identical bytes, so loading at version 91 reads every
        // field that storing writes.
        Assert.Equal(file, Store(document));
        // g+12 was never set, so it comes back as an empty string.
        Assert.Equal(new object[] { 7u, "Water", "", new string('x', 300), "second", "first", -3, 2.5f, 5, 99.5f, 12, "Race", (byte)200 },
            new object[] { *(uint*)(g + 4), Text(g + 8), Text(g + 12), Text(g + 16), Text(g + 20), Text(g + 24), *(int*)(g + 28),
                *(float*)(g + 40), *(int*)(m + 8), *(float*)(m + 16), *(int*)(s + 36), Text(s + 44), *(byte*)(s + 56) });
    }

    [Fact]
    public void OlderVersionsReadOnlyTheFieldsTheyHadAndKeepTheDefaults()
    {
        nint g = (nint)Module1.CreateGraph(), s = (nint)NewScreenArray();
        *(float*)(g + 36) = 1.5f;
        *(int*)(s + 20) = 9;
        *(int*)(s + 36) = 12;
        SetText(s + 44, "Race");
        *(int*)(s + 52) = 4;
        // Each file is stored once; the loads below read it at different versions.
        byte[] graphFile = Store(ar => Module1.SerializeGraph((CLCDGraph*)g, (CArchive*)ar));
        byte[] screensFile = Store(ar => Module1.SerializeScreenArray((CLCDScreenArray*)s, (CArchive*)ar));

        Func<uint, float> graphAt = version =>
        {
            nint loaded = (nint)Module1.CreateGraph();
            Load(graphFile, version, ar => Module1.SerializeGraph((CLCDGraph*)loaded, (CArchive*)ar));
            return *(float*)(loaded + 36);
        };
        Func<uint, string> screensAt = version =>
        {
            // The heap hands the freed block out again: the screen array gets a block that held other bytes.
            byte* used = (byte*)Module1.@new(60);
            // Because the block is filled with 0xEE, every expected default must come from
            // ConstructScreenArray or from loading, not from zeroed memory.
            for (int i = 0; i < 60; i++)
            {
                used[i] = 0xEE;
            }

            Module1.delete(used);
            nint loaded = (nint)NewScreenArray();
            Load(screensFile, version, ar => Module1.SerializeScreenArray((CLCDScreenArray*)loaded, (CArchive*)ar));
            // Joins +20, +36, the text at +44, the short at +48 (never set here, so 10 must be its
            // default) and +52.
            return string.Join(" ", *(int*)(loaded + 20), *(int*)(loaded + 36), Text(loaded + 44), *(short*)(loaded + 48), *(int*)(loaded + 52));
        };

        // The float at +36 is read from version 89 on; at 88 it keeps CreateGraph's 0.
        Assert.Equal(0f, graphAt(88));
        Assert.Equal(1.5f, graphAt(89));
        // Each later version reads one more field. At 49, +20 keeps its default 1, and at 54 it
        // reads 9. At 65, +36 reads 12 instead of 8. At 90 the text is read, and at 91 the int at
        // +52.
        Assert.Equal("1 8  10 0", screensAt(49));
        Assert.Equal("9 8  10 0", screensAt(54));
        Assert.Equal("9 12  10 0", screensAt(65));
        Assert.Equal("9 12 Race 10 0", screensAt(90));
        Assert.Equal("9 12 Race 10 4", screensAt(91));
    }

    private static readonly string TemplateFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template");

    private static Template ExampleTemplate()
    {
        Template template = new Template();
        template.ReadTemplate(Path.Combine(TemplateFolder, "Images"), Directory.GetFiles(TemplateFolder, "*.xml").First());
        return template;
    }

    /// <summary>
    /// Once the modal loop runs, presses the button of the dialog's control that button gives (null: not yet).
    /// Only EndDialog ends the dialog, so one still open a tick after the press is ended with 0.
    /// </summary>
    private static Timer PressSoon(nint dialog, Func<Button> button)
    {
        Button pressed = null;
        // Ticks arrive through the message loop, so they run inside ShowDialog's modal loop while
        // DoModal waits.
        Timer timer = new Timer { Interval = 100 };
        timer.Tick += (sender, e) =>
        {
            // Reached only on a tick after the press. Ending with 0 turns a press that did not end
            // the dialog into a wrong result instead of a hang.
            if (pressed != null)
            {
                timer.Stop();
                Module1.EndDialog((CDialog*)dialog, 0);
            }
            else
            {
                // button may give null while the dialog's controls are not ready; the next tick
                // asks again.
                pressed = button();
                pressed?.PerformClick();
            }
        };
        timer.Start();
        return timer;
    }

    [Theory]
    [InlineData(false, 2)]
    [InlineData(true, 1)]
    public void DesignerDialogEditsTheTemplateAndEndsWithTheButtonsResult(bool ok, int expected)
    {
        // 280 bytes cover the three gcroot slots set up below, at +264, +272 and +276.
        nint f = (nint)Module1.@new(280);
        Module1.InitDesignerHandle((fs*)(f + 264));
        Module1.InitDesignerProxyHandle((fv*)(f + 272));
        Module1.InitTemplateHandle((fu*)(f + 276));
        Template template = ExampleTemplate();
        Module1.SetTemplate((fu*)(f + 276), template);
        // OK should end with 1 and Cancel with 2, the Windows IDOK and IDCANCEL values, as the
        // InlineData pairs expect.
        using (PressSoon(f, () => ok ? Module1.GetDesigner((fs*)(f + 264)).uxOK : Module1.GetDesigner((fs*)(f + 264)).uxCancel))
        {
            Assert.Equal(expected, Module1.DoModal<CLCDDesignerForm>((CLCDDesignerForm*)f, &Module1.DesignerFormOnInitDialog));
        }

        // Either way, the designer holds the very Template object placed at +276.
        Assert.Same(template, Module1.GetDesigner((fs*)(f + 264)).Template);
    }

    /// <summary>
    /// Static because SelectorOnInitDialog is passed as a function pointer and cannot capture
    /// anything. Each run sets it before DoModal so the click handlers reach the current block.
    /// </summary>
    private static nint selectorForm;

    private static int SelectorOnInitDialog(CTemplateSelectorForm* form)
    {
        Module1.WinFormsDialogOnInitDialog<TemplateSelector>(form);
        TemplateSelector selector = Module1.GetTemplateSelector((hu*)((nint)form + 264));
        selector.uxCreate.Click += (sender, e) => Module1.TemplateSelectorFormOnCreateClick((CTemplateSelectorForm*)selectorForm, sender, e);
        selector.uxClose.Click += (sender, e) => Module1.TemplateSelectorFormOnCloseClick((CTemplateSelectorForm*)selectorForm, sender, e);
        selector.LoadTemplates(Path.Combine(TemplateFolder, "Images"), TemplateFolder);
        return 1;
    }

    [Fact]
    public void TemplateSelectorStoresTheClickedTemplateOnCreateOnly()
    {
        Template previous = new Template { Name = "previous" };
        Func<bool, (int, string)> run = create =>
        {
            nint f = selectorForm = (nint)Module1.@new(280);
            *(int*)(f + 264) = (int)(IntPtr)GCHandle.Alloc(null);
            Module1.InitTemplateHandle((fu*)(f + 276));
            Module1.SetTemplate((fu*)(f + 276), previous);
            TemplateSelector selector() => Module1.GetTemplateSelector((hu*)(f + 264));
            Button clickListedThenCreate()
            {
                // A click on a listed template selects it, which enables Create.
                ListView list = selector().Controls.OfType<ListView>().First();
                // Returning null while the list is empty makes PressSoon try again on the next
                // tick.
                if (list.Items.Count == 0)
                {
                    return null;
                }

                list.Items[0].Selected = true;
                return selector().uxCreate;
            }

            // Create needs a listed template selected first; Close is pressed as it is.
            using (PressSoon(f, () => create ? clickListedThenCreate() : selector().uxClose))
            {
                int result = Module1.DoModal<CTemplateSelectorForm>((CTemplateSelectorForm*)f, &SelectorOnInitDialog);
                return (result, Module1.GetTemplate((fu*)(f + 276)).Name);
            }
        };

        // Create stores the first listed template, Example Dash, and ends with 1. Close ends with
        // 2 and leaves the previous template in place.
        Assert.Equal((1, "Example Dash"), run(true));
        Assert.Equal((2, "previous"), run(false));
    }

    [Fact]
    public void ToColorNamesFuchsiaAndAquaMagentaAndCyan()
    {
        // The values are COLORREF, with red in the low byte, so 0x0000FF is red. 0xFF00FF and
        // 0xFFFF00 are the colors that also carry the names Fuchsia and Aqua. The dialog is passed
        // as null.
        Assert.Equal(new[] { "Magenta", "Cyan", "Red" },
            new[] { 0xFF00FFu, 0xFFFF00u, 0x0000FFu }.Select(c => Module1.WarningLEDDesignerToColor(null, c).Name));
    }

    [Fact]
    public void GCHandleSlotsHoldSetAndFree()
    {
        int slot = 0;
        // A stack int serves as the slot. Init returns that same address, and before Set the
        // handle's target reads as null.
        fv* proxySlot = Module1.InitDesignerProxyHandle((fv*)&slot);
        Assert.Null(Module1.GetDesignerProxy(proxySlot));
        CLCDDesignerForm.delegate_proxy_type proxy = new CLCDDesignerForm.delegate_proxy_type(null);
        Module1.SetDesignerProxy(proxySlot, proxy);
        Assert.Same(proxy, Module1.GetDesignerProxy(proxySlot));
        // The handle's Target gives the same proxy object.
        Assert.Same(proxy, Module1.GetDesignerProxyTarget(proxySlot));
        Module1.FreeDesignerProxyHandle(proxySlot);
        // Freeing the handle also zeroes the slot.
        Assert.Equal(0, slot);
    }
}
