/*
 * Reads two archive formats, a binary ".zbp" package and ordinary zip files, to find their shared
 * base folder, list the ".bm2" board files inside, and extract them to disk. Each public entry
 * point chooses the format from the ".zbp" extension alone. The zip methods stream entries through
 * SharpZipLib and temporarily switch its global name code page to 437, restoring it afterwards.
 * The package methods first parse the whole header with ReadPackageData into entries with recorded
 * payload offsets, then seek back to each payload and inflate it. Package extraction checks every
 * output path against the target root, inflates into a staging folder under one shared size
 * budget, and moves files into place only after every entry has been staged.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;

namespace PelteMex.TitanConverter
{
    public class TitanPackager
    {        
        /// <summary>
        /// Chunk size for zip copy buffers and for the compressed and decompressed buffers used
        /// while inflating package payloads.
        /// </summary>
        public const Int32 BufferSize = 4096;

        /// <summary>
        /// Upper bound on the file count a package header may declare, checked before any entry
        /// record is read.
        /// </summary>
        private const int MaximumPackageEntryCount = 100000;
        /// <summary>
        /// Upper bound, in bytes, on any folder or file name string read from a package.
        /// </summary>
        private const int MaximumPackagePathLength = 32768;
        /// <summary>
        /// Default budget for the total inflated bytes of one package extraction: 536870912 is 512
        /// × 1024 × 1024, so 512 MiB shared by all entries.
        /// </summary>
        private const long MaximumPackageUncompressedSize = 536870912L;

		/// <summary>
		/// One file record from a package header. HasPayload is false when the declared size was
		/// zero, and then no compressed-size field or payload follows in the file. CompressedSize
		/// and PayloadOffset are filled in by the second pass of ReadPackageData.
		/// </summary>
		private sealed class PackageEntry
		{
			public string FileName { get; init; }
			public bool HasPayload { get; init; }
			public uint CompressedSize { get; set; }
			public long PayloadOffset { get; set; }
		}

		/// <summary>
		/// Parsed package header. FolderName stays empty unless the package type is Folder.
		/// </summary>
		private sealed class PackageData
		{
			public PackageTypeEnum PackageType { get; init; }
			public string FolderName { get; set; }
			public List<PackageEntry> Entries { get; } = new();
		}

        /// <summary>
        /// The extension test is case-insensitive, so ".ZBP" also takes the package route. Every
        /// other extension is read as a zip.
        /// </summary>
        public static string GetFolderName(string sourcePath)
        {
            if (Path.GetExtension(sourcePath).ToLower() == ".zbp") { return GetPackageFolderName(sourcePath); }
            return GetZipFolderName(sourcePath);

        }
        /// <summary>
        /// Computes the longest directory prefix shared by all file entries, ignoring "__macosx"
        /// folders, and returns only its last segment. Example: "Game/Boards/a.bm2" and
        /// "Game/Boards/b.bm2" give "Game/Boards", so "Boards" is returned. "Game/a.bm2" and
        /// "Other/b.bm2" share nothing and give "". A missing file gives String.Empty. If no file
        /// entry qualifies, the result is null.
        /// </summary>
        public static string GetZipFolderName(string sourcePath)
        {
            if (!File.Exists(sourcePath)) { return String.Empty; }
            string baseFolderName = null;
            using (FileStream fs = File.OpenRead(sourcePath))
            {
                // ZipStrings.CodePage is static, so the previous value is saved here and restored
                // in the finally block. The provider registration makes code page 437 available on
                // .NET Core.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                int oldDefaultCodepage = ZipStrings.CodePage;
                ZipStrings.CodePage = 437;
                try
                {
                    ZipInputStream zs = new ZipInputStream(fs);
                    ZipEntry entry;
                    while ((entry = zs.GetNextEntry()) != null)
                    {
                        if (entry.IsFile)
                        {
                            // Only the directory part of each file entry takes part. A file at the
                            // archive root yields "", and once the base becomes "" it never
                            // changes again.
                            string entryName = Path.GetDirectoryName(CleanPath(entry.Name));
                            if (String.IsNullOrEmpty(entryName))
                            {
                                entryName = "";
                            }
                            string entryPath = entryName;
                            entryPath = CleanPath(entryPath);
                            // The "__macosx" test runs on the lowercased directory path, so these
                            // entries never affect the base folder.
                            if (!entryPath.ToLower().StartsWith("__macosx"))
                            {
                                if (baseFolderName == null)
                                {
                                    baseFolderName = entryPath;
                                }
                                else if (baseFolderName.Length != 0 && baseFolderName != entryPath)
                                {
                                    // The base is kept only when the entry's directory equals it
                                    // or lies under it with a separator right after the prefix.
                                    // Otherwise the base shrinks to the segments both paths share.
                                    // Example: base "Game" and entry "Games" fail the separator
                                    // test, and because the first segments differ, the base
                                    // becomes "".
                                    if (!entryPath.StartsWith(baseFolderName) || entryPath.Length <= baseFolderName.Length ||
                                        entryPath[baseFolderName.Length] != Path.DirectorySeparatorChar)
                                    {
                                        string[] baseList = baseFolderName.Split(Path.DirectorySeparatorChar);
                                        string[] entryList = entryPath.Split(Path.DirectorySeparatorChar);
                                        baseFolderName = "";
                                        // Compares segment by segment, ordinally and
                                        // case-sensitively, and stops at the first mismatch.
                                        for (int i = 0; i < baseList.Length && i < entryList.Length; i++)
                                        {
                                            if (String.CompareOrdinal(baseList[i], entryList[i]) == 0)
                                            {
                                                if (baseFolderName.Length == 0)
                                                {
                                                    baseFolderName = baseList[i];
                                                }
                                                else
                                                {
                                                    baseFolderName = Path.Combine(baseFolderName, baseList[i]);
                                                }
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    fs.Close();
                    if (!string.IsNullOrEmpty(baseFolderName))
                    {
                        // Keeps only the text after the last separator, so a nested prefix such as
                        // "Game/Boards" is reported as "Boards".
                        int last = baseFolderName.LastIndexOf(Path.DirectorySeparatorChar);
                        if (last > 0)
                        {
                            baseFolderName = baseFolderName.Substring(last + 1);
                        }
                    }
                    return baseFolderName;
                }
                finally
                {
                    ZipStrings.CodePage = oldDefaultCodepage;
                }
            }
        }
        /// <summary>
        /// A Folder package reports its stored folder name. A Boards package reports the source
        /// file name without its extension. Both results pass through CleanPath.
        /// </summary>
        public static string GetPackageFolderName(string sourcePath)
        {
            if (!File.Exists(sourcePath)) { return ""; }
            using (FileStream fs = File.OpenRead(sourcePath))
            using (BinaryReader reader = new BinaryReader(fs))
            {
                PackageData package = ReadPackageData(reader);
                return CleanPath(package.PackageType == PackageTypeEnum.Folder
                ? package.FolderName
                : Path.GetFileNameWithoutExtension(sourcePath));
            }
        }
        /// <summary>
        /// For zips, the base folder is computed first so that the listed board paths are relative
        /// to it. For packages, the root folder is left out.
        /// </summary>
        public static List<string> GetBoardList(string sourcePath)
        {
            if (Path.GetExtension(sourcePath).ToLower() == ".zbp") { return GetPackageBoardList(sourcePath, false); }
            string folder = GetZipFolderName(sourcePath);
            return GetZipBoardList(sourcePath, folder);
        }
        /// <summary>
        /// Lists ".bm2" paths in header order without inflating anything. Entries without a
        /// payload, with an empty name, or with a path of 248 or more characters are skipped. With
        /// includeRoot, each path is prefixed by the package folder name. GetPackageEntryPath
        /// throws InvalidDataException for a ".." segment or an escaping path, and that aborts the
        /// whole listing.
        /// </summary>
        public static List<string> GetPackageBoardList(string sourcePath, bool includeRoot)
        {
            List<string> packageList = new List<string>();
            if (!File.Exists(sourcePath)) { return packageList; }
            using (FileStream fs = File.OpenRead(sourcePath))
            using (BinaryReader reader = new BinaryReader(fs))
            {
                PackageData package = ReadPackageData(reader);
                string folderName = includeRoot ? package.FolderName : string.Empty;

                foreach (PackageEntry entry in package.Entries)
                {
                    if (!entry.HasPayload || entry.CompressedSize == 0)
                        continue;

                    string outputPath = GetPackageEntryPath(folderName, entry.FileName);
                    if (outputPath == null)
                        continue;

                    if (Path.GetExtension(outputPath).ToLower() == ".bm2" && outputPath.Length < 248)
                    {
                        packageList.Add(outputPath);
                    }
                }

                return packageList;
            }
        }
        /// <summary>
        /// Lists ".bm2" files relative to baseFolderName. Example: base "Boards" and entry
        /// "Boards/level1.bm2" give "level1.bm2". Here "__macosx" is tested against the raw entry
        /// name, not the cleaned directory.
        /// </summary>
        public static List<string> GetZipBoardList(string sourcePath, string baseFolderName)
        {
            List<string> boardList = new List<string>();
            if (!File.Exists(sourcePath)) { return boardList; }

            List<string> packageList = new List<string>();
            if (!File.Exists(sourcePath)) { return packageList; }
            using (FileStream fs = File.OpenRead(sourcePath))
            {
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                int oldDefaultCodepage = ZipStrings.CodePage;
                ZipStrings.CodePage = 437;
                try
                {
                    ZipInputStream zs = new ZipInputStream(fs);
                    ZipEntry entry;
                    while ((entry = zs.GetNextEntry()) != null)
                    {
                        if (!entry.Name.ToLower().StartsWith("__macosx"))
                        {
                            string packagePath = CleanPath(entry.Name);
                            if (entry.IsFile)
                            {
                                string outputPath;
                                if (baseFolderName.Length > 0 && packagePath.StartsWith(baseFolderName))
                                {
                                    // The cut removes the base prefix plus the one separator that
                                    // follows it.
                                    outputPath = string.Format("{0}", packagePath.Substring(baseFolderName.Length + 1));
                                }
                                else
                                {
                                    outputPath = string.Format("{0}", packagePath);
                                }
                                if (Path.GetExtension(outputPath).ToLower() == ".bm2")
                                {
                                    boardList.Add(outputPath);
                                }
                            }
                        }
                    }
                    fs.Close();
                    return boardList;
                }
                finally
                {
                    ZipStrings.CodePage = oldDefaultCodepage;
                }
            }
        }
        /// <summary>
        /// Dispatches on the ".zbp" extension, case-insensitively. Both routes return the paths of
        /// the extracted ".bm2" files.
        /// </summary>
        public static List<string> ExpandFile(string sourcePath, string targetFolderPath, string baseFolderName)
        {
            if (Path.GetExtension(sourcePath).ToLower() == ".zbp")
            {
                return ExpandPackageFile(sourcePath, targetFolderPath, baseFolderName);
            }

            return ExpandZipFile(sourcePath, targetFolderPath, baseFolderName);
        }
        /// <summary>
        /// Applies the default 512 MiB budget from MaximumPackageUncompressedSize.
        /// </summary>
        public static List<string> ExpandPackageFile(string sourcePath, string targetFolderPath, string baseFolderName)
        {
            return ExpandPackageFile(sourcePath, targetFolderPath, baseFolderName, MaximumPackageUncompressedSize);
        }

        /// <summary>
        /// Works in three phases: parse the header and plan every destination, inflate each payload
        /// into a staging folder, then move the staged files over the final paths. Paths are
        /// validated before anything is written, so an escaping or conflicting entry aborts the
        /// call with nothing placed. Returns the full paths of the moved ".bm2" files.
        /// </summary>
        internal static List<string> ExpandPackageFile(
            string sourcePath,
            string targetFolderPath,
            string baseFolderName,
            long maximumUncompressedSize)
        {
            List<string> packageList = new List<string>();
            if (!File.Exists(sourcePath)) { return packageList; }

            string targetRoot = Path.GetFullPath(targetFolderPath);
            // Records whether this call creates the target root. If so, the finally block removes
            // the root again when it is left empty.
            bool ownsTargetRoot = !Directory.Exists(targetRoot);
            string temporaryRoot = null;
            try
            {
                using (FileStream fs = File.OpenRead(sourcePath))
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    PackageData package = ReadPackageData(reader);
                    // A package whose folder equals baseFolderName is unpacked straight into the
                    // target. Otherwise the folder name is kept as a subfolder. Example: folder
                    // "Boards" with base "Boards" writes target\x.bm2. With base "", the same
                    // package writes target\Boards\x.bm2.
                    string destinationFolder = package.FolderName == baseFolderName
                        ? string.Empty
                        : package.FolderName;

                    // Keyed by the resolved full path, ignoring case. Remove followed by Add lets
                    // the last entry that maps to a path replace any earlier one.
                    Dictionary<string, (PackageEntry Entry, string OutputPath)> destinations =
                        new(StringComparer.OrdinalIgnoreCase);

                    foreach (PackageEntry entry in package.Entries)
                    {
                        if (!entry.HasPayload || entry.CompressedSize == 0)
                            continue;

                        string outputPath = GetPackageEntryPath(destinationFolder, entry.FileName);
                        if (outputPath == null)
                            continue;

                        string collisionKey = GetContainedPackagePath(targetRoot, outputPath);
                        // Entries whose full path is longer than 248 characters are dropped
                        // silently rather than failing the package.
                        if (collisionKey.Length > 248)
                            continue;

                        destinations.Remove(collisionKey);
                        destinations.Add(collisionKey, (entry, outputPath));
                    }

                    // Rejects any plan where one output file's path is also a parent directory of
                    // another output. This runs before the target or staging folders are created.
                    ValidatePackageOutputPaths(targetRoot, destinations.Keys.ToList());

                    Directory.CreateDirectory(targetRoot);
                    // The staging folder is a uniquely named child of the target root. The finally
                    // block deletes it whether the call succeeds or fails.
                    temporaryRoot = Path.Combine(targetRoot, ".zbp-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(temporaryRoot);

                    // One budget is shared by all entries. Each entry may inflate at most what is
                    // still left, and its written bytes are subtracted even when its inflation
                    // fails.
                    long remainingSize = maximumUncompressedSize;
                    List<(string TemporaryPath, string FinalPath)> stagedEntries = new();
                    foreach ((string collisionKey, (PackageEntry entry, string outputPath)) in destinations)
                    {
                        // Jumps to the payload start that ReadPackageData recorded, because the
                        // header pass skipped over every payload.
                        reader.BaseStream.Position = entry.PayloadOffset;
                        // The staged file mirrors the entry's relative path under the staging
                        // root, and this call re-checks containment.
                        string temporaryPath = GetContainedPackagePath(temporaryRoot, outputPath);
                        string temporaryFolder = Path.GetDirectoryName(temporaryPath);
                        if (!string.IsNullOrEmpty(temporaryFolder))
                            Directory.CreateDirectory(temporaryFolder);

                        bool expanded = TryInflatePackageEntry(
                            reader,
                            entry.CompressedSize,
                            remainingSize,
                            temporaryPath,
                            out long writtenSize);
                        remainingSize -= writtenSize;
                        // A truncated or corrupt payload drops only this entry and deletes its
                        // partial file. Going over the size budget throws instead, which aborts
                        // the whole extraction.
                        if (!expanded)
                        {
                            File.Delete(temporaryPath);
                            continue;
                        }

                        stagedEntries.Add((temporaryPath, collisionKey));
                    }

                    // Runs only after every entry has been staged. Each move overwrites any
                    // existing file at the final path, which is the resolved collision key.
                    foreach ((string temporaryPath, string outputPath) in stagedEntries)
                    {
                        string outputFolder = Path.GetDirectoryName(outputPath);
                        if (!string.IsNullOrEmpty(outputFolder))
                            Directory.CreateDirectory(outputFolder);
                        File.Move(temporaryPath, outputPath, true);

                        if (Path.GetExtension(outputPath).ToLower() == ".bm2")
                        {
                            packageList.Add(outputPath);
                        }
                    }

                    return packageList;
                }
            }
            catch (InvalidDataException)
            {
                throw;
            }
            catch (Exception ex) when (
                ex is EndOfStreamException or InvalidOperationException or SharpZipBaseException)
            {
                throw new InvalidDataException("The package contains invalid or truncated data.", ex);
            }
            finally
            {
                // Removes the staging tree in every outcome, together with any files staged but
                // not yet moved.
                if (!string.IsNullOrEmpty(temporaryRoot) && Directory.Exists(temporaryRoot))
                {
                    Directory.Delete(temporaryRoot, true);
                }

                // Removes the target root only if this call created it and nothing ended up
                // inside, for example when every entry was skipped or the call failed.
                if (ownsTargetRoot && Directory.Exists(targetRoot) &&
                    !Directory.EnumerateFileSystemEntries(targetRoot).Any())
                {
                    Directory.Delete(targetRoot);
                }
            }
        }

        /// <summary>
        /// Parses the layout from the current position. First a type byte. For a Folder package, a
        /// UInt32 length and an ASCII name follow. Then a UInt32 file count and that many records,
        /// each holding a UInt32 name length, the name and a UInt32 declared size. Last, for each
        /// entry whose declared size is non-zero, a UInt32 compressed size followed by that many
        /// payload bytes. The declared size is only tested against zero.
        /// </summary>
        private static PackageData ReadPackageData(BinaryReader reader)
        {
            PackageTypeEnum packageType = (PackageTypeEnum)ReadPackageByte(reader, "package type");
            if (packageType != PackageTypeEnum.Boards && packageType != PackageTypeEnum.Folder)
                throw new InvalidDataException("The package has an unsupported package type.");

            PackageData package = new PackageData { PackageType = packageType, FolderName = string.Empty };
            if (packageType == PackageTypeEnum.Folder)
            {
                uint folderNameLength = ReadPackageUInt32(reader, "folder name length");
                package.FolderName = CleanPath(
                    ReadPackageString(reader, folderNameLength, "folder name"))
                    .TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                // Called only so that it throws: a folder name that would resolve outside a root
                // is rejected, and the returned path is discarded.
                if (!string.IsNullOrEmpty(package.FolderName))
                    GetContainedPackagePath(Path.GetTempPath(), package.FolderName);
            }

            uint entryCount = ReadPackageUInt32(reader, "file count");
            long availableBytes = reader.BaseStream.Length - reader.BaseStream.Position;
            // Each record needs at least two UInt32 fields (8 bytes), so the count cannot exceed
            // the remaining bytes divided by 8. Example: 80 bytes left allow at most 10 entries.
            if (entryCount > MaximumPackageEntryCount || entryCount > (ulong)(availableBytes / sizeof(uint) / 2))
                throw new InvalidDataException("The package contains an impossible file count.");

            for (uint i = 0; i < entryCount; i++)
            {
                uint fileNameLength = ReadPackageUInt32(reader, "file name length");
                string fileName = CleanPath(ReadPackageString(reader, fileNameLength, "file name"));
                uint declaredSize = ReadPackageUInt32(reader, "declared size");
                package.Entries.Add(new PackageEntry { FileName = fileName, HasPayload = declaredSize != 0 });
            }

            foreach (PackageEntry entry in package.Entries)
            {
                if (!entry.HasPayload)
                    continue;

                // Payloads are skipped with Seek, so only their offsets and sizes are kept. Each
                // size is first checked against the bytes that remain.
                entry.CompressedSize = ReadPackageUInt32(reader, "compressed size");
                long remainingBytes = reader.BaseStream.Length - reader.BaseStream.Position;
                if (entry.CompressedSize > (ulong)remainingBytes)
                    throw new InvalidDataException("The package contains a truncated compressed payload.");

                entry.PayloadOffset = reader.BaseStream.Position;
                reader.BaseStream.Seek(entry.CompressedSize, SeekOrigin.Current);
            }

            return package;
        }

        /// <summary>
        /// Turns a premature end of stream into InvalidDataException naming the missing field, so
        /// callers see one exception type for bad packages.
        /// </summary>
        private static byte ReadPackageByte(BinaryReader reader, string fieldName)
        {
            try
            {
                return reader.ReadByte();
            }
            catch (EndOfStreamException ex)
            {
                throw new InvalidDataException($"The package is missing its {fieldName}.", ex);
            }
        }

        /// <summary>
        /// Same conversion as ReadPackageByte, for the little-endian UInt32 fields.
        /// </summary>
        private static uint ReadPackageUInt32(BinaryReader reader, string fieldName)
        {
            try
            {
                return reader.ReadUInt32();
            }
            catch (EndOfStreamException ex)
            {
                throw new InvalidDataException($"The package is missing its {fieldName}.", ex);
            }
        }

        /// <summary>
        /// Bounds the length by MaximumPackagePathLength and by the remaining bytes before
        /// allocating anything. Encoding.ASCII turns bytes above 127 into '?'.
        /// </summary>
        private static string ReadPackageString(BinaryReader reader, uint byteLength, string fieldName)
        {
            long availableBytes = reader.BaseStream.Length - reader.BaseStream.Position;
            if (byteLength > MaximumPackagePathLength || byteLength > (ulong)availableBytes)
                throw new InvalidDataException($"The package contains an invalid {fieldName} length.");

            byte[] buffer = reader.ReadBytes((int)byteLength);
            if (buffer.Length != byteLength)
                throw new InvalidDataException($"The package contains a truncated {fieldName}.");

            return Encoding.ASCII.GetString(buffer);
        }

        /// <summary>
        /// Returns null when the name is empty after its leading separators are removed, and the
        /// caller then skips the entry. Throws on any ".." segment. The final call throws for a
        /// path that resolves outside a root, such as one Path.Combine treats as rooted.
        /// </summary>
        private static string GetPackageEntryPath(string folderName, string fileName)
        {
            fileName = fileName.TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (fileName.Length == 0)
                return null;

            string outputPath = string.IsNullOrEmpty(folderName)
                ? fileName
                : Path.Combine(folderName, fileName);

            if (outputPath.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                .Any(pathSegment => pathSegment == ".."))
            {
                throw new InvalidDataException("The package contains a parent-directory path segment.");
            }

            GetContainedPackagePath(Path.GetTempPath(), outputPath);
            return outputPath;
        }

        /// <summary>
        /// Resolves relativePath under root and requires the result to start with root plus a
        /// trailing separator. That way "C:\out2" is refused for root "C:\out", and a path equal to
        /// the root itself also throws. Returns the resolved full path.
        /// </summary>
        private static string GetContainedPackagePath(string root, string relativePath)
        {
            string fullRoot = Path.GetFullPath(root);
            string fullPath = Path.GetFullPath(Path.Combine(fullRoot, relativePath));
            string rootPrefix = fullRoot.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ||
                fullRoot.EndsWith(Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal)
                ? fullRoot
                : fullRoot + Path.DirectorySeparatorChar;
            StringComparison comparison = GetPackagePathComparison();

            if (!fullPath.StartsWith(rootPrefix, comparison))
                throw new InvalidDataException("The package entry escapes the extraction directory.");

            return fullPath;
        }

        /// <summary>
        /// For each output path, walks up its parent directories while they are still under the
        /// root, and throws if any parent is itself another output file. Example: "target\a.bm2"
        /// together with "target\a.bm2\b.bm2" throws. The set ignores case on every platform.
        /// </summary>
        private static void ValidatePackageOutputPaths(string root, List<string> outputPaths)
        {
            StringComparison comparison = GetPackagePathComparison();
            HashSet<string> filePaths = new(outputPaths, StringComparer.OrdinalIgnoreCase);
            string fullRoot = Path.GetFullPath(root);
            string rootPrefix = fullRoot.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ||
                fullRoot.EndsWith(Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal)
                ? fullRoot
                : fullRoot + Path.DirectorySeparatorChar;

            foreach (string outputPath in outputPaths)
            {
                string ancestorPath = Path.GetDirectoryName(outputPath);
                while (!string.IsNullOrEmpty(ancestorPath) && ancestorPath.StartsWith(rootPrefix, comparison))
                {
                    if (filePaths.Contains(ancestorPath))
                        throw new InvalidDataException("The package contains conflicting entry paths.");
                    ancestorPath = Path.GetDirectoryName(ancestorPath);
                }
            }
        }

        /// <summary>
        /// An empty folderPath means the current directory. Returns true when path is inside
        /// folderPath or equal to it.
        /// </summary>
        private static bool IsWithinFolder(string folderPath, string path)
        {
            string fullRoot = Path.GetFullPath(string.IsNullOrEmpty(folderPath) ? "." : folderPath);
            string fullPath = Path.GetFullPath(path);
            string rootPrefix = Path.EndsInDirectorySeparator(fullRoot)
                ? fullRoot
                : fullRoot + Path.DirectorySeparatorChar;
            StringComparison comparison = GetPackagePathComparison();
            return fullPath.StartsWith(rootPrefix, comparison) ||
                string.Equals(fullPath + Path.DirectorySeparatorChar, rootPrefix, comparison);
        }

        /// <summary>
        /// Windows paths compare without regard to case, all other platforms compare ordinally.
        /// </summary>
        private static StringComparison GetPackagePathComparison()
        {
            return OperatingSystem.IsWindows()
                ? StringComparison.OrdinalIgnoreCase
                : StringComparison.Ordinal;
        }

        /// <summary>
        /// Inflates at most compressedSize bytes from the reader into outputPath. Returns false
        /// when the compressed bytes run out before the stream ends, when the reader hits end of
        /// file, when the inflater can make no progress, or when SharpZipLib reports bad data.
        /// Throws once the output exceeds maximumUncompressedSize. writtenSize reports the bytes
        /// written even on failure, and the output file is left for the caller to delete.
        /// </summary>
        private static bool TryInflatePackageEntry(
            BinaryReader reader,
            uint compressedSize,
            long maximumUncompressedSize,
            string outputPath,
            out long writtenSize)
        {
            var inflater = new ICSharpCode.SharpZipLib.Zip.Compression.Inflater();
            byte[] compressedBuffer = new byte[BufferSize];
            byte[] decompressedBuffer = new byte[BufferSize];
            long remainingCompressedBytes = compressedSize;
            writtenSize = 0;

            using (FileStream output = File.Create(outputPath))
            {
                try
                {
                    while (!inflater.IsFinished)
                    {
                        if (inflater.IsNeedingInput)
                        {
                            // The inflater still wants data but this entry's compressed bytes are
                            // used up, which means the payload is truncated.
                            if (remainingCompressedBytes == 0)
                                return false;

                            int toRead = (int)Math.Min(compressedBuffer.Length, remainingCompressedBytes);
                            int actuallyRead = 0;
                            // Repeats the read because a single Read call may return fewer bytes
                            // than requested.
                            while (actuallyRead < toRead)
                            {
                                int read = reader.Read(compressedBuffer, actuallyRead, toRead - actuallyRead);
                                if (read == 0)
                                    return false;
                                actuallyRead += read;
                            }

                            inflater.SetInput(compressedBuffer, 0, actuallyRead);
                            remainingCompressedBytes -= actuallyRead;
                        }

                        int written = inflater.Inflate(decompressedBuffer, 0, decompressedBuffer.Length);
                        // Zero output can mean the stream finished or that more input is needed,
                        // and both are handled. In any other state the inflater cannot go on, so
                        // the entry fails.
                        if (written == 0)
                        {
                            if (inflater.IsFinished)
                                break;
                            if (inflater.IsNeedingInput)
                                continue;
                            return false;
                        }

                        writtenSize += written;
                        // Checked before the write, so no byte past the budget reaches disk.
                        // Example: with a 10000-byte limit, the third 4096-byte chunk brings the
                        // total to 12288, and the call throws before writing it.
                        if (writtenSize > maximumUncompressedSize)
                            throw new InvalidDataException(
                                "The package exceeds the maximum supported expansion size.");
                        output.Write(decompressedBuffer, 0, written);
                    }
                }
                catch (SharpZipBaseException)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Streams each zip entry to disk. The base folder prefix is stripped, and entries outside
        /// the target or longer than 248 characters are skipped. A failure on one entry removes
        /// that entry's ".bm2" path from the result and moves on. A failure in the outer stream
        /// returns an empty list. Returned paths are the targetFolderPath-based combinations, not
        /// resolved full paths.
        /// </summary>
        public static List<string> ExpandZipFile(string sourcePath, string targetFolderPath, string baseFolderName)
        {
            string outputPath = String.Empty;
            string outputFolder;
            List<string> packageList = new List<string>();
            if (!File.Exists(sourcePath)) { return packageList; }
            byte[] buffer = new byte[BufferSize];
            using (FileStream fs = File.OpenRead(sourcePath))
            {
                if (fs.Length == 0) { return new List<string>();  }
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                int oldDefaultCodepage = ZipStrings.CodePage;
                ZipStrings.CodePage = 437;
                try
                {
                    ZipInputStream zs = new ZipInputStream(fs);
                    ZipEntry entry;
                    while ((entry = zs.GetNextEntry()) != null)
                    {
                        try
                        {
                            if (entry.Name.ToLower().StartsWith("__macosx"))
                            {
                                continue;
                            }
                            string entryPath = CleanPath(entry.Name);
                            if (entry.IsFile)
                            {
                                // A negative Size means the archive does not record this entry's
                                // length, which is the branch below that copies until Read returns
                                // 0.
                                long remain = entry.Size;
                                if (baseFolderName.Length > 0 && entryPath.StartsWith(baseFolderName))
                                {
                                    outputPath = Path.Combine(targetFolderPath, entryPath.Substring(baseFolderName.Length + 1));
                                }
                                else
                                {
                                    outputPath = Path.Combine(targetFolderPath, entryPath);
                                }
                                // Checked on the combined path, so names that climb out of the
                                // target are skipped.
                                if (!IsWithinFolder(targetFolderPath, outputPath)) { continue; }
                                if (outputPath.Length > 248) { continue; }
                                // The path is listed before the file is written, so the catch
                                // below can take it back out if writing fails.
                                if (Path.GetExtension(outputPath).ToLower() == ".bm2")
                                {
                                    packageList.Add(outputPath);
                                }
                                outputFolder = Path.GetDirectoryName(outputPath);
                                if (!Directory.Exists(outputFolder))
                                {
                                    Directory.CreateDirectory(outputFolder);
                                }
                                FileStream os = File.Create(outputPath);
                                if (remain < 0)
                                {
                                    // zip file has no size...
                                    long read = 1;
                                    while (read > 0)
                                    {
                                        read = zs.Read(buffer, 0, BufferSize);
                                        os.Write(buffer, 0, (int)read);
                                    }
                                }
                                else
                                {
                                    while (remain > 0)
                                    {
                                        // Reads at most one buffer, or whatever remains of the
                                        // entry if that is smaller.
                                        int count = ((remain > BufferSize) ? BufferSize : (int)remain);
                                        long read = zs.Read(buffer, 0, count);
                                        os.Write(buffer, 0, (int)read);
                                        remain = remain - read;
                                    }
                                }
                                os.Close();
                            }
                            else
                            {
                                // is a directory
                                if (baseFolderName.Length > 0 && entryPath.StartsWith(baseFolderName))
                                {
                                    // A directory entry that is exactly the base folder maps to
                                    // the target itself and is skipped.
                                    if (entryPath.Length > baseFolderName.Length)
                                    {
                                        outputFolder = Path.Combine(targetFolderPath, entryPath.Substring(baseFolderName.Length + 1));
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    outputFolder = Path.Combine(targetFolderPath, entryPath);
                                }
                                if (!IsWithinFolder(targetFolderPath, outputFolder)) { continue; }
                                if (!Directory.Exists(outputFolder))
                                {
                                    Directory.CreateDirectory(outputFolder);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            if (Path.GetExtension(outputPath).ToLower() == ".bm2")
                            {
                                packageList.Remove(outputPath);
                            }
                        }
                    }
                    fs.Close();
                    ZipStrings.CodePage = oldDefaultCodepage;
                    return packageList;
                }
                catch
                {
                    ZipStrings.CodePage = oldDefaultCodepage;
                    return new List<string>();
                }
            }
        }
        /// <summary>
        /// Converts both slash kinds to the platform separator, then removes every character that
        /// is invalid in a file name except that separator. Example on Windows:
        /// "Game/Boards/a?.bm2" becomes "Game\Boards\a.bm2". Null or empty input returns
        /// String.Empty.
        /// </summary>
        public static string CleanPath(string sourcePath)
        {
            if (string.IsNullOrEmpty(sourcePath))
            {
                return String.Empty;
            }
            sourcePath = sourcePath.Replace('/', Path.DirectorySeparatorChar);
            sourcePath = sourcePath.Replace('\\', Path.DirectorySeparatorChar);
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                if (c != Path.DirectorySeparatorChar)
                {
                    sourcePath = sourcePath.Replace(c.ToString(), string.Empty);
                }
            }
            return sourcePath;
        }
    }
}
