using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using HarfBuzzSharp;

namespace PelteMex.Rubicon.Rubicon;

/// <summary>
/// Resolves the faces an activity names to bundled font files: a face is found by its file name
/// and, behind that, by the family name recorded in the file itself, with a fallback face when
/// neither matches.
/// </summary>
public sealed class BundledFontResolver
{
    private readonly BundledFace _fallback;
    /// <summary>
    /// Both maps ignore case, so "arial" and "Arial" find the same face.
    /// </summary>
    private readonly Dictionary<string, BundledFace> _facesByStem =
        new Dictionary<string, BundledFace>(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, BundledFace> _facesByInternalName =
        new Dictionary<string, BundledFace>(StringComparer.OrdinalIgnoreCase);

    public BundledFontResolver(IEnumerable<string> fontDirectories)
    {
        if (fontDirectories == null)
            throw new ArgumentNullException(nameof(fontDirectories));

        foreach (var directory in fontDirectories)
        {
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
                continue;

            // TrueType files are registered before OpenType ones in each directory, which decides
            // which file keeps a duplicated stem.
            foreach (var path in Directory.EnumerateFiles(directory, "*.ttf", SearchOption.AllDirectories))
                AddFont(path);
            foreach (var path in Directory.EnumerateFiles(directory, "*.otf", SearchOption.AllDirectories))
                AddFont(path);
        }

        // Throws when nothing loaded, so the fallback below is always a real face.
        if (_facesByStem.Count == 0)
            throw new InvalidOperationException(
                "BundledFontResolver found no font files in the supplied directories.");

        // Prefers the file stem, then the family name, and only then any loaded face.
        if (!_facesByStem.TryGetValue("ArialMT", out _fallback)
            && !_facesByInternalName.TryGetValue("Arial", out _fallback))
        {
            // No Arial in the bundle: fall back to whatever loaded first so a specimen directory
            // that lacks a particular face still produces a renderable font.
            foreach (var face in _facesByStem.Values)
            {
                _fallback = face;
                break;
            }
        }
    }

    /// <summary>
    /// Resolves the face an allocated font is drawn with: the file that carries the family the
    /// activity named, or the fallback face when none does.
    /// </summary>
    internal SizedFont Resolve(AtomFont atomFont)
    {
        return new SizedFont(FindFace(atomFont.Family, out _), atomFont.Size);
    }

    /// <summary>
    /// The file stem a family is served from, for a layout report that records which real file
    /// stood in where one could not be found, together with how the match was made.
    /// </summary>
    internal string ResolveFileStem(string mappedFamily, out BundledFontMatch match)
    {
        return FindFace(mappedFamily, out match).Stem;
    }

    /// <summary>
    /// Registers a single font file in the stem map, then under the internal family name it
    /// carries.
    /// </summary>
    private void AddFont(string path)
    {
        BundledFace face;
        try
        {
            face = BundledFace.Load(path);
            if (face == null)
                return;
        }
        catch
        {
            // A font file we cannot parse is one we cannot use; skip it rather than fail the
            // whole conversion.
            return;
        }

        // The first file loaded keeps a stem; a later file with the same stem in another folder is
        // ignored.
        if (!_facesByStem.ContainsKey(face.Stem))
            _facesByStem[face.Stem] = face;

        if (!string.IsNullOrEmpty(face.FamilyName))
        {
            // The regular member wins a collision between two files that share a family name,
            // which is the member an activity naming only the family is reproducing. For any
            // other kind of collision the first file loaded keeps the name.
            if (!_facesByInternalName.TryGetValue(face.FamilyName, out var existing)
                || (face.IsRegular && !existing.IsRegular))
            {
                _facesByInternalName[face.FamilyName] = face;
            }
        }
    }

    private BundledFace FindFace(string mapped, out BundledFontMatch match)
    {
        if (!string.IsNullOrEmpty(mapped))
        {
            match = BundledFontMatch.FileName;
            // A file-stem match is tried before a family-name match, so a file named like a family
            // wins over a file that records that family.
            if (_facesByStem.TryGetValue(mapped, out var byStem))
                return byStem;

            match = BundledFontMatch.FamilyName;
            if (_facesByInternalName.TryGetValue(mapped, out var byFamily))
                return byFamily;
        }

        // A null or empty name goes straight to the fallback.
        match = BundledFontMatch.Fallback;
        return _fallback;
    }
}

/// <summary>A font face loaded from one bundled font file.</summary>
internal sealed class BundledFace
{
    private readonly Font _font;
    private const int FamilyNameId = 1;
    private const int SubfamilyNameId = 2;

    private BundledFace(
        string stem,
        Font font,
        int unitsPerEm,
        FontExtents extents,
        string familyName,
        bool isRegular)
    {
        Stem = stem;
        _font = font;
        UnitsPerEm = unitsPerEm;
        Ascender = extents.Ascender;
        Descender = extents.Descender;
        LineGap = extents.LineGap;
        FamilyName = familyName;
        IsRegular = isRegular;
    }

    /// <summary>The file name without its extension — what an activity's font resource names.</summary>
    public string Stem { get; }

    /// <summary>The family name recorded in the file, for matching a face asked for by family.</summary>
    public string FamilyName { get; }

    /// <summary>Whether this member of its family is the plain upright one rather than bold, italic or oblique.</summary>
    public bool IsRegular { get; }

    public int UnitsPerEm { get; }

    /// <summary>The hhea ascender.</summary>
    public int Ascender { get; }

    /// <summary>The hhea descender, normally negative.</summary>
    public int Descender { get; }

    /// <summary>The hhea line gap.</summary>
    public int LineGap { get; }

    /// <summary>
    /// Loads the face in a font file, or returns null when the file has no glyphs, no units per
    /// em or no horizontal font extents.
    /// </summary>
    public static BundledFace Load(string path)
    {
        using (var blob = Blob.FromFile(path))
        {
            var face = new Face(blob, 0);
            // A face with no glyphs or no units per em cannot be measured, so the file is skipped.
            if (face.GlyphCount == 0 || face.UnitsPerEm <= 0)
            {
                face.Dispose();
                return null;
            }

            var font = new Font(face);
            font.SetFunctionsOpenType();
            if (!font.TryGetHorizontalFontExtents(out var extents))
            {
                font.Dispose();
                face.Dispose();
                return null;
            }

            // The name and OS/2 tables are read while the blob is still open, since the spans
            // point into it.
            using (var nameTable = face.ReferenceTable(new Tag('n', 'a', 'm', 'e')))
            using (var os2 = face.ReferenceTable(new Tag('O', 'S', '/', '2')))
            {
                return new BundledFace(
                    System.IO.Path.GetFileNameWithoutExtension(path),
                    font,
                    face.UnitsPerEm,
                    extents,
                    ReadName(nameTable.AsSpan(), FamilyNameId),
                    IsRegularFace(os2.AsSpan(), nameTable.AsSpan()));
            }
        }
    }

    /// <summary>
    /// The regular face of its family — weight 400 with neither italic nor oblique set — judged
    /// first from the OS/2 table, whose usWeightClass (+4) and fsSelection (+62) are the standard's
    /// own statement, and from the style name only when the table is too short to carry either.
    /// </summary>
    private static bool IsRegularFace(ReadOnlySpan<byte> os2, ReadOnlySpan<byte> names)
    {
        // fsSelection bit 0 (italic) and bit 5 (oblique).
        const int styleBits = 0x0001 | 0x0020;

        // usWeightClass sits at offset 4 and fsSelection at 62, so 64 bytes are needed to read
        // both.
        if (os2.Length >= 64)
        {
            var weight = BinaryPrimitives.ReadUInt16BigEndian(os2[4..]);
            var selection = BinaryPrimitives.ReadUInt16BigEndian(os2[62..]);
            return weight == 400 && (selection & styleBits) == 0;
        }

        // OS/2 is optional; a face without it is still usable, the style name is all there is.
        return string.Equals(ReadName(names, SubfamilyNameId), "Regular", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Reads a name-table entry: an English-US Microsoft string wins, any Microsoft string is the
    /// next preference, and a Macintosh Roman string is the last resort.
    /// </summary>
    private static string ReadName(ReadOnlySpan<byte> table, int wantedId)
    {
        if (table.Length < 6)
            return null;

        var recordCount = BinaryPrimitives.ReadUInt16BigEndian(table[2..]);
        var stringOffset = BinaryPrimitives.ReadUInt16BigEndian(table[4..]);

        string fallback = null;
        // Stops at the declared record count or when the next 12-byte record would pass the table
        // end, whichever comes first.
        for (var i = 0; i < recordCount && 6 + 12 * (i + 1) <= table.Length; i++)
        {
            var record = table.Slice(6 + 12 * i, 12);
            var platformId = BinaryPrimitives.ReadUInt16BigEndian(record);
            var encodingId = BinaryPrimitives.ReadUInt16BigEndian(record[2..]);
            var languageId = BinaryPrimitives.ReadUInt16BigEndian(record[4..]);
            var nameId = BinaryPrimitives.ReadUInt16BigEndian(record[6..]);
            var length = BinaryPrimitives.ReadUInt16BigEndian(record[8..]);
            // A record's string offset is relative to the string storage start given in the
            // header.
            var offset = stringOffset + BinaryPrimitives.ReadUInt16BigEndian(record[10..]);

            // Strings that would run past the table are skipped instead of read out of bounds.
            if (nameId != wantedId || offset + length > table.Length)
                continue;

            var value = table.Slice(offset, length);
            // Microsoft strings are UTF-16 big-endian; encoding 0 is symbol and 1 is Unicode BMP.
            var microsoft = platformId == 3 && encodingId is 0 or 1;
            if (microsoft)
            {
                var text = Encoding.BigEndianUnicode.GetString(value);
                // 0x0409 is English (United States), returned at once; other languages only become
                // a fallback.
                if (languageId == 0x0409)
                    return text;
                // The first usable string becomes the fallback, so a Macintosh entry found earlier
                // beats a later non-English Microsoft one.
                fallback ??= text;
            }
            else if (platformId == 1 && encodingId == 0)
            {
                // Latin-1 keeps the high bytes, where a reader that decoded this as ASCII would
                // substitute '?' for any non-ASCII byte the file happens to carry.
                fallback ??= Encoding.Latin1.GetString(value);
            }
        }
        return fallback;
    }

    /// <summary>
    /// The advance width of a run after shaping: the sum of the shaped glyphs' horizontal advances.
    /// </summary>
    public long ShapedAdvance(string text)
    {
        if (string.IsNullOrEmpty(text))
            return 0;

        using var buffer = new HarfBuzzSharp.Buffer();
        buffer.AddUtf16(text);
        // Script, language and direction are guessed from the text, so mixed-script runs can shape
        // differently.
        buffer.GuessSegmentProperties();
        _font.Shape(buffer);

        long advance = 0;
        var positions = buffer.GetGlyphPositionSpan();
        for (var i = 0; i < positions.Length; i++)
        {
            var position = positions[i];
            // Advances are in font units; a long sum avoids overflow on long runs.
            advance += position.XAdvance;
        }
        return advance;
    }
}
