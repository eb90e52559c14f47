/*
 * Tests the activity's rich text editor: it is loaded with markup, given a drawing size, driven by
 * key events, and its readable text, marked-up text and text properties are asserted. The first
 * test writes the editor's markup back to a label's RichTextEditorMarkedUpText property and
 * reopens it to read the style back. The other tests cover undo and redo, a deletion undone after
 * the caret moved, typing before an unlabelled button chunk, apostrophes in slot button
 * attributes, and deep copies of speech chunks.
 */
using System.Drawing;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Design;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.RichText;
using Color = System.Drawing.Color;
using Label = PelteMex.Atom.Label;

namespace Program.Tests.Engine;

[Collection(EngineCollection.Name)]
public class RichTextEditorTests(EngineFixture engine)
{
    [Fact]
    public async Task ALabelsTextIsTypedStyledAndJustifiedInTheEditorAndKeptOnTheLabel()
    {
        using var d = await DesignSurface.Open(engine, "RichText");
        d.Designer.SetCurrentTool(DesignToolType.Label);
        d.Drag(new(100, 100), new(500, 160));
        // The label just drawn is the only selected atom; its id is kept for the property writes
        // below.
        string label = Assert.Single(d.Mode.SelectionList).Atom.UniqueId;
        await Set("Hello");

        // The page's text editor dialog: loaded with the label's markup, typed into and styled.
        RichTextEditorInterface editor = Load();
        var shown = new List<TextProps>();
        // Every TextProps the editor reports is collected, so the center justification can be
        // found among them.
        editor.TextPropsChanged += shown.Add;
        IInputInterface input = editor.GetInputInterface();
        // The letters arrive as KeyDown events only, and " world" ends up after "Hello".
        foreach (char c in " world")
            input.KeyDown(new KeyboardEvent { Key = c.ToString(), Code = c == ' ' ? "Space" : "Key" + char.ToUpperInvariant(c) });
        // Five Shift+ArrowLeft presses select "world", the last five letters, so bold and blue
        // apply only there.
        Select(editor, 5);
        editor.ToggleBold();
        editor.SetSelectedTextColor(Color.Blue);
        editor.SetHorizontalJustification(HorizontalJust.Center);
        Assert.Equal("Hello world", editor.GetReadableText());
        Assert.Contains(shown, p => p.HorizontalJust == HorizontalJust.Center);
        // The editor's markup is written back to the label before the editor is disposed.
        await Set(editor.GetMarkedUpText()!);
        editor.Dispose();

        Assert.Equal("Hello world", d.Designer.GetAtomTextPlain(label));
        Assert.Equal(HorizontalJust.Center, ((Label)d.Atom(label)).HorzJust);
        // Reopened on the label's text: without a selection the editor shows the whole text's style.
        using RichTextEditorInterface again = Load();
        // With no selection, Bold reads false and the justification reads center.
        Assert.Equal((false, HorizontalJust.Center), (again.GetTextProps().Bold, again.GetTextProps().HorizontalJust));
        Select(again, 5);
        // Selecting "world" again shows the bold and blue kept in the saved markup.
        Assert.Equal((true, Color.Blue.ToArgb()), (again.GetTextProps().Bold, again.GetTextProps().TextColor.ToArgb()));

        RichTextEditorInterface Load()
        {
            RichTextEditorInterface opened = d.Activity.GetRichTextEditorInterface();
            opened.LoadEditor((string)d.Designer.GetAtom(label).PropertyValues.First(p => p.Name == "RichTextEditorMarkedUpText").Value, label);
            opened.GetDrawingSurfaceInterface().SizeChanged(400, 60);
            return opened;
        }

        static void Select(RichTextEditorInterface editor, int letters)
        {
            for (var i = 0; i < letters; i++)
                editor.GetInputInterface().KeyDown(new KeyboardEvent { Key = "ArrowLeft", Code = "ArrowLeft", ShiftKey = true });
        }

        Task Set(string markup) => d.Designer.SetAtomValues([new AtomValueChanges { AtomId = label, Changes = [
            new AtomPropertyValue("RichTextEditorMarkedUpText", markup, AtomPropertyType.RichText)] }]);
    }

    [Fact]
    public async Task AStyleUndoneRedoneAndUndoneAgainIsGone()
    {
        using var d = await DesignSurface.Open(engine, "RichTextRedo");
        using RichTextEditorInterface editor = d.Activity.GetRichTextEditorInterface();
        editor.LoadEditor("Hello", "");
        editor.GetDrawingSurfaceInterface().SizeChanged(400, 60);
        // Selects all five letters of "Hello" before the style is toggled.
        for (var i = 0; i < 5; i++)
            editor.GetInputInterface().KeyDown(new KeyboardEvent { Key = "ArrowLeft", Code = "ArrowLeft", ShiftKey = true });
        string plain = editor.GetMarkedUpText()!;
        editor.ToggleBold();
        string bold = editor.GetMarkedUpText()!;
        Assert.NotEqual(plain, bold);

        // Undo, redo and a second undo must alternate exactly between the plain and bold markup.
        editor.Undo();
        Assert.Equal(plain, editor.GetMarkedUpText());
        editor.Redo();
        Assert.Equal(bold, editor.GetMarkedUpText());
        editor.Undo();
        Assert.Equal(plain, editor.GetMarkedUpText());
    }

    [Fact]
    public async Task ADeletedLetterIsUndoneWhereItWasAfterTheCaretMoved()
    {
        using var d = await DesignSurface.Open(engine, "RichTextDelete");
        using RichTextEditorInterface editor = d.Activity.GetRichTextEditorInterface();
        editor.LoadEditor("Hello", "");
        editor.GetDrawingSurfaceInterface().SizeChanged(400, 60);
        // Backspace removes the final "o", and Home then moves the caret away from where the
        // letter was.
        editor.GetInputInterface().KeyDown(new KeyboardEvent { Key = "Backspace", Code = "Backspace" });
        editor.GetInputInterface().KeyDown(new KeyboardEvent { Key = "Home", Code = "Home" });
        Assert.Equal("Hell", editor.GetReadableText());

        editor.Undo();
        // The undo puts the "o" back at the end, not at the caret.
        Assert.Equal("Hello", editor.GetReadableText());
    }

    [Fact]
    public async Task LettersTypedBeforeAButtonWithoutALabelAreKept()
    {
        // A symbol button with no label is an empty chunk; the letters typed at it go into its label.
        using var d = await DesignSurface.Open(engine, "RichTextEmptyButton");
        using RichTextEditorInterface editor = d.Activity.GetRichTextEditorInterface();
        editor.LoadEditor("{:button label='' symbol=''}Hi", "");
        editor.GetDrawingSurfaceInterface().SizeChanged(400, 60);
        // Home places the caret before the button chunk.
        editor.GetInputInterface().KeyDown(new KeyboardEvent { Key = "Home", Code = "Home" });
        foreach (char c in "ab")
            editor.GetInputInterface().KeyDown(new KeyboardEvent { Key = c.ToString(), Code = "Key" + char.ToUpperInvariant(c) });
        Assert.Equal("abHi", editor.GetReadableText());
    }

    [Fact]
    public async Task ASlotButtonWhoseLabelSlotAndValueHoldAnApostropheReadsBackAsWritten()
    {
        using var d = await DesignSurface.Open(engine, "RichTextSlotButton");
        d.Designer.SetCurrentTool(DesignToolType.Label);
        d.Drag(new(100, 100), new(500, 160));
        string label = Assert.Single(d.Mode.SelectionList).Atom.UniqueId;
        // Apostrophes inside the label, slot and value attributes are escaped with a backslash.
        await Set(@"{:slotButton label='it\'s' symbol='' slot='who\'s' value='it\'s'}");
        string saved = Markup();
        // The saved markup keeps the tag exactly as written.
        Assert.Contains(@"{:slotButton label='it\'s' symbol='' slot='who\'s' value='it\'s'}", saved);

        // The label's saved text, set again, reads back as the same slot button.
        await Set(saved);
        // Setting the saved markup again gives identical markup, and the plain text is the label
        // "it's".
        Assert.Equal((saved, "it's"), (Markup(), d.Designer.GetAtomTextPlain(label)));

        string Markup() => (string)d.Designer.GetAtom(label).PropertyValues.First(p => p.Name == "RichTextEditorMarkedUpText").Value;
        Task Set(string markup) => d.Designer.SetAtomValues([new AtomValueChanges { AtomId = label, Changes = [
            new AtomPropertyValue("RichTextEditorMarkedUpText", markup, AtomPropertyType.RichText)] }]);
    }

    [Fact]
    public void ACopiedSpeechEffectOrStyleKeepsItsOwnSpeechStyle()
    {
        var format = new TextFormatting(new FontDescr(), Color.Black, Color.White);
        // Covers both a speech effect chunk and a speech style chunk.
        foreach (ContentChunk chunk in new ContentChunk[] { new SpeechEffectChunk(null, format, new SpeechStyle(), "laugh"), new SpeechStyleChunk(null, format, new SpeechStyle()) })
        {
            ContentChunk copy = chunk.DeepCopyOf();
            // Changing the copy's speech style must leave the original's false; the chunk's type
            // name is the assertion message, so a failure names the chunk.
            copy.TheSpeechStyle.HasPitch = true;
            Assert.False(chunk.TheSpeechStyle.HasPitch, chunk.GetType().Name);
        }
    }
}
