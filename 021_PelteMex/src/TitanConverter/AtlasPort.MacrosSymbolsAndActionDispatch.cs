using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Versioning;
using System.Text;

using Microsoft.Win32;

using Microsoft.Extensions.Logging;

using PelteMex.Rubicon.ActivityConverter.Internal.Skia;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.AseCore;
using PelteMex.AseCore.Ast;
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.Rubicon;
using PelteMex.Rubicon.InteropServices.Images;
using ProjectSys;
using SkiaSharp;


namespace PelteMex.TitanConverter
{
	/// <summary>
	/// <para>AtlasPort acts as a customized processor for AtlasArgs. It is updated with data for 
	/// each board and button during the conversion process. Buttons can access information
	/// about other buttons through AtlasPort.</para>
	/// </summary>
	public partial class AtlasPort : PelteMex.Rubicon.Rubicon.IAtlasPort
	{
		/// <summary>
		/// Check to see if there are movable buttons that don't all implement snapback in the same way
		/// </summary>
		/// <param name="titanBoard">The board being analyzed</param>
		public void AnalyzeMovableButtons(TitanBoard titanBoard)
		{
			// The snapback method is reset for each board. The first movable button sets the
			// expected method, and each later movable button is compared with it.
			SnapbackMethod = TitanSnapbackEnum.NotApplicable;
			foreach (TitanButton titanButton in titanBoard.ButtonList)
			{
				if (titanButton.IsMovable)
				{
					if (SnapbackMethod == TitanSnapbackEnum.NotApplicable)
					{
						if (titanButton.HasFlag(TitanButtonFlag.SpriteSnapback))
						{
							SnapbackMethod = TitanSnapbackEnum.SnapbackOn;
						}
						else
						{
							SnapbackMethod = TitanSnapbackEnum.SnapbackOff;
						}
					}
					else
					{
						TitanSnapbackEnum snapbackMethodForButton = TitanSnapbackEnum.SnapbackOff;
						if (titanButton.HasFlag(TitanButtonFlag.SpriteSnapback))
						{
							snapbackMethodForButton = TitanSnapbackEnum.SnapbackOn;
						}
						if (snapbackMethodForButton != SnapbackMethod)
						{
							// Only one warning is raised per board. The scan stops at the first
							// mismatch, so SnapbackMethod keeps the first button's value.
							AddWarning(WarningTypeEnum.MovableSnapback, titanBoard);
							return;
						}
					}
				}
			}
		}
		/// <summary>
		/// Do other actions need to know whether a given variable is already displayed by a button in this board. 
		/// This will reduce the number of actions for making variables visible.
		/// </summary>
		/// <param name="variable">A variable</param>
		/// <returns>True if the variable is embedded on the board.</returns>
		public bool VariableEmbeddedInLabel(string variable)
		{
			// Keys are stored in lower case, so this lookup ignores case, matching
			// FindEmbeddedVariables.
			string key = variable.ToLower();
			return EmbeddedVariableDictionary.ContainsKey(key);			
		}
		/// <summary>
		/// Find out which variables have been embedded in labels or messages on the board.
		/// These variables don't need separate actions to display them.
		/// </summary>
		/// <param name="titanBoard">The board being analyzed</param>
		public void FindEmbeddedVariables(TitanBoard titanBoard)
		{
			// The dictionary only ever describes the board most recently passed in, so it must be
			// rebuilt before that board's buttons are exported.
			EmbeddedVariableDictionary.Clear();
			foreach (TitanButton titanButton in titanBoard)
			{
				if (titanButton.HasItems)
				{
					foreach (TitanItem titanItem in titanButton.ItemList)
					{
						TitanTextItem titanTextItem = titanItem as TitanTextItem;
						if (titanTextItem != null)
						{
							string text = titanTextItem.Text;
							List<string> variableList = GetVariableListFromEmbedded(text);
							if (variableList.Count != 0)
							{
								foreach (string variable in variableList)
								{
									string key = variable.ToLower();
									EmbeddedVariableDictionary[key] = true;
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Exporting local variables of a board; nothing is done here.
		/// </summary>
		/// <param name="titanBoard">Board to be exported</param>
		public void ExportLocalVariables(TitanBoard titanBoard)
		{
		}
		/// <summary>
		/// A port specific method for exporting a global variable
		/// </summary>
		/// <param name="variable">The variable being exported</param>
		/// <param name="titanValue">The initial value for the variable</param>
		public void ExportGlobalVariable(string variable, string titanValue)
		{
			// Global variables go into the project folder.
			ExportVariable(TitanProject, variable, titanValue);
		}
		/// <summary>
		/// A port specific method for exporting a local variable
		/// </summary>
		/// <param name="variable">The variable being exported</param>
		/// <param name="titanValue">The initial value for the variable</param>
		public void ExportLocalVariable(string variable, string titanValue)
		{
			// Local variables go into the current page, so CurrentAtlasPage must already be set.
			ExportVariable(CurrentAtlasPage.PageRecord, variable, titanValue);
		}
		/// <summary>
		/// Export a variable
		/// </summary>
		/// <param name="folder">Folder in which to create the variable</param>
		/// <param name="variable">The name of the variable being exported</param>
		/// <param name="titanValue">The value of the variable being exported</param>
		public void ExportVariable(MpsFolder folder, string variable, string titanValue)
		{
			MpsVariableStore variableStore = folder.VariableStore;
			// The first export of a name wins. A later export with a different initial value is
			// ignored.
			if (variableStore.HasVariable(variable))
			{
				return;
			}
			MpsVariable mpsVariable = new MpsVariable();
			mpsVariable.Name = variable;
			// The order index is the store count before the add, so variables get 0, 1, 2 and so
			// on in the order they are exported.
			mpsVariable.OrderIndex = variableStore.Count;
			// An empty value, or one containing '{', becomes a string with no initial value set.
			if (string.IsNullOrEmpty(titanValue) || titanValue.Contains('{'))
			{
				mpsVariable.Type = AseValueType.Text;
			}
			else if (IsNumber(titanValue))
			{
				mpsVariable.Type = AseValueType.Number;
				// A numeric value becomes an Int32 with that number as its initial value, for
				// example "42" gives 42.
				mpsVariable.InitialValue = new AseSingleVar(Convert.ToInt32(titanValue));
			}
			else
			{
				mpsVariable.Type = AseValueType.Text;
				mpsVariable.InitialValue = new AseSingleVar(titanValue);
			}
			variableStore.AddVariable(mpsVariable);
		}
		/// <summary>
		/// A port specific method for preparing global macros for export
		/// </summary>
		/// <param name="titanBoard">Used if we need information from the board</param>
		public void ExportGlobalMacros(TitanBoard titanBoard)
		{
			// UseGlobalMacros decides where macros are exported. Exactly one of ExportGlobalMacros
			// and ExportLocalMacros does the work.
			if (!UseGlobalMacros)
			{
				return;
			}
			ExportMacros(titanBoard, TitanProject);
		}
		/// <summary>
		/// A port specific method for preparing local macros for export
		/// </summary>
		/// <param name="titanBoard">Used if we need information from the board</param>
		public void ExportLocalMacros(TitanBoard titanBoard)
		{
			if (UseGlobalMacros)
			{
				return;
			}
			ExportMacros(titanBoard, CurrentAtlasPage.PageRecord);
		}
		/// <summary>
		/// Export macros. This might happen in global macros or local macros.
		/// </summary>
		/// <param name="titanBoard">The board being exported</param>
		/// <param name="parentFolder">Global project or page in which to put macros</param>
		public void ExportMacros(TitanBoard titanBoard, MpsFolder parentFolder)
		{
			bool isGlobal = false;
			if (titanBoard.MacroCount == 0)
			{
				return;
			}
			foreach (TitanMacro titanMacro in titanBoard.MacroList)
			{
				string name = GetMacroName(titanMacro.Name, null, titanBoard);
				MpsMacro mpsMacro;
				if (isGlobal)
				{
					mpsMacro = new MpsMacro(name, null, null, new string[]
					{
						"thisObject"
					});
				}
				else
				{
					mpsMacro = new MpsMacro(name, null, null);
				}
				// Block state and the refresh flag are reset before each macro, so state from one
				// macro's actions does not carry into the next.
				RemoveBlocks();
				PrepareForActionProcessing();
				List<string> scriptLines = new List<string>();
				foreach (TitanAction titanAction in titanMacro.ActionList)
				{
					scriptLines.AddRange(ExportAction(titanAction, titanMacro.ActionList, null, titanBoard));
				}
				// The refresh call is added after all of the macro's actions, so it runs last.
				if (NeedsVariableRefresh)
				{
					scriptLines.Add("RefreshAllVariables()");
				}
				// Blocks are cleared once the macro's actions have been exported.
				ClearBlock(TitanBlockEnum.All);
				mpsMacro.Script = string.Join("\r\n", scriptLines.ToArray());
				// A macro that already exists with the same name is updated in place, and only
				// when its script differs byte for byte. Identical scripts leave it untouched.
				MpsMacro existingMacro = parentFolder.GetMacro(name);
				if (existingMacro != null)
				{
					if (string.CompareOrdinal(existingMacro.Script, mpsMacro.Script) != 0)
					{
						existingMacro.Set(mpsMacro.Name, mpsMacro.DescriptionKey, mpsMacro.Params);
						existingMacro.Script = mpsMacro.Script;
					}
				}
				else
				{
					parentFolder.AddMacro(mpsMacro);
				}
			}
		}
		/// <summary>
		/// Perform actions necessary for the board before calling exportAction for any action
		/// </summary>
		public void PrepareForActionProcessing()
		{
			NeedsVariableRefresh = false;
		}
		/// <summary>
		/// Recreate the variable comparison type that Titan uses
		/// </summary>
		/// <param name="titanAction">The action invoking the comparison</param>
		/// <returns>TitanComparisonTypeEnum value</returns>
		public TitanComparisonTypeEnum GetComparisonType(TitanAction titanAction)
		{
			// Bits 8 to 11 of the flags hold the comparison type, so flags 0x0312 give
			// (0x0300 >> 8) = 3.
			return (TitanComparisonTypeEnum)((titanAction.Flags & TitanAction.ComparisonTypeMask) >> TitanAction.ComparisonTypeShift);
		}
		/// <summary>
		/// Create a symbolReference for bitmapItem.
		/// </summary>
		/// <param name="bitmapItem">The item containing the metafile</param>
		/// <returns>a SymbolReference</returns>
		public SymbolReference CreateSymbolRef(TitanBitmapItem bitmapItem)
		{
			// Library symbols ("SYM:") are referenced directly, and the bitmap is never decoded.
			string text = GetSymbolIdentifier(bitmapItem);

			// If it's a library symbol, return it.
			if (!string.IsNullOrEmpty(text) && text.StartsWith("SYM:"))
			{
				return new SymbolReference(text);
			}

			// Decode the embedded bitmap, make its key colour transparent and store it as local art. If anything fails,
			// the placeholder symbol is used instead.
			try
			{
				// A null item or an empty buffer leads to the placeholder symbol rather than an
				// exception.
				byte[] bmpData = bitmapItem?.GetBmpBuffer();
				IImage image = (bmpData != null && bmpData.Length > 0) ? ImageFactory.LoadFromData(bmpData) : null;
				if (image == null)
				{
					_logger?.LogWarning("Could not decode embedded bitmap art ({Width}x{Height}, {BitCount}bpp); using the placeholder symbol.",
						bitmapItem?.LocalInfo?.Width, bitmapItem?.LocalInfo?.Height, bitmapItem?.LocalInfo?.BitCount);
					return FallbackSymbolRef;
				}

				// The image is disposed once it has been stored. Only the returned identifier is
				// used after this point.
				using (image)
				{
					// The item colour acts as the key colour. It is made transparent only when the
					// image actually uses it.
					if (image.UsesTransparency(bitmapItem.ItemColor))
					{
						image.MakeTransparent(bitmapItem.ItemColor);
					}

					// For "IMAGE:" identifiers the prefix is removed, and that name is passed on
					// so an existing linked image can be reused. Any other identifier produces a
					// new linked image.
					if (!string.IsNullOrEmpty(text) && text.StartsWith("IMAGE:"))
					{
						text = LocalMediaManager.CreateLinkedImageIfNecessary(image, text.Substring("IMAGE:".Length));
					}
					else
					{
						text = LocalMediaManager.CreateLinkedImage(image, null);
					}
				}

				// An empty identifier means nothing was stored, so the placeholder symbol is used.
				if (string.IsNullOrEmpty(text))
				{
					return FallbackSymbolRef;
				}
				return new SymbolReference(text, 0, LocalMediaManager);
			}
			catch (Exception ex)
			{
				_logger?.LogWarning(ex, "Could not embed bitmap art; using the placeholder symbol.");
				return FallbackSymbolRef;
			}
		}

		/// <summary>
		/// Create a symbolReference for metafileItem
		/// </summary>
		/// <param name="metafileItem">The item containing the metafile</param>
		/// <param name="metafile">The metafile from metafileItem that is currently needed</param>
		/// <returns>a SymbolReference</returns>
		public SymbolReference CreateSymbolRef(TitanMetafileItem metafileItem, Image metafile)
		{
			string symbolIdentifier = GetSymbolIdentifier(metafileItem);

			if (!string.IsNullOrEmpty(symbolIdentifier) && symbolIdentifier.StartsWith("SYM:"))
			{
				return new SymbolReference(symbolIdentifier);
			}

			// Rasterize the metafile and store it as local art; the placeholder symbol is used when that fails.
			try
			{
				using (IImage embeddedImage = CreateEmbeddedMetafileImage(metafileItem, metafile))
				{
					if (embeddedImage == null)
					{
						return FallbackSymbolRef;
					}
					if (!string.IsNullOrEmpty(symbolIdentifier) && symbolIdentifier.StartsWith("IMAGE:"))
					{
						symbolIdentifier = LocalMediaManager.CreateLinkedImageIfNecessary(embeddedImage, symbolIdentifier.Substring("IMAGE:".Length));
					}
					else
					{
						symbolIdentifier = LocalMediaManager.CreateLinkedImage(embeddedImage, null);
					}
				}

				if (string.IsNullOrEmpty(symbolIdentifier))
				{
					return FallbackSymbolRef;
				}

				return new SymbolReference(symbolIdentifier, 0, LocalMediaManager);
			}
			catch (Exception ex)
			{
				_logger?.LogWarning(ex, "Could not embed metafile art; using the placeholder symbol.");
				return FallbackSymbolRef;
			}
		}

		/// <summary>
		/// Produces a raster image for the metafile art. Enhanced metafile bytes are rendered with SkiaSharp; otherwise,
		/// on Windows, the metafile is resized with System.Drawing.
		/// </summary>
		/// <returns>The image, or null if none could be produced.</returns>
		private IImage CreateEmbeddedMetafileImage(TitanMetafileItem metafileItem, Image metafile)
		{
			byte[] metafileBytes = metafileItem?.Data;
			// The SkiaSharp path is used only when no Image was passed in and the raw bytes are an
			// enhanced metafile. Otherwise the System.Drawing path below is tried.
			if (metafile == null && metafileBytes != null && MetafileHelper.IsEnhancedMetafile(metafileBytes))
			{
				return RasterizeEnhancedMetafile(metafileItem);
			}

			// The System.Drawing path needs Windows 6.1 or later, matching the platform attribute
			// on CreateRasterizedMetafileImage. Elsewhere the result is null, and the caller then
			// uses the placeholder symbol.
			if (!System.OperatingSystem.IsWindowsVersionAtLeast(6, 1))
			{
				return null;
			}

			Metafile emfPlusMetafile = metafile as Metafile;
			// Only a metafile created here from the bytes is disposed. A metafile passed in by the
			// caller is left alive for the caller.
			bool ownMetafile = false;
			if (emfPlusMetafile == null)
			{
				if (metafileBytes == null || metafileBytes.Length == 0)
				{
					return null;
				}

				emfPlusMetafile = MetafileHelper.GetMetafileFromData(metafileBytes);
				ownMetafile = true;
			}
			if (emfPlusMetafile == null)
			{
				return null;
			}

			try
			{
				return CreateRasterizedMetafileImage(metafileItem, emfPlusMetafile);
			}
			finally
			{
				if (ownMetafile)
				{
					emfPlusMetafile.Dispose();
				}
			}
		}

		/// <summary>
		/// Renders an embedded EMF+ metafile's bytes to transparent PNG art with SkiaSharp, keeping the metafile frame's aspect.
		/// </summary>
		/// <returns>The rendered image, or null if it could not be rendered or the result is blank.</returns>
		private IImage RasterizeEnhancedMetafile(TitanMetafileItem metafileItem)
		{
			if (!EmfSkiaRenderer.TryGetFrameSize(metafileItem.Data, out SKSize frame))
			{
				return null;
			}
			// The frame size is rounded and kept at least 1. For example, a frame of 0.4 by 120.6
			// gives 1 by 121.
			int frameWidth = Math.Max(1, (int)Math.Round((double)frame.Width));
			int frameHeight = Math.Max(1, (int)Math.Round((double)frame.Height));
			Size hintSize = GetMetafileRasterSize(metafileItem, frameWidth, frameHeight);
			// AspectRect fits the frame's aspect ratio inside the hinted size, so the art is not
			// stretched.
			Rectangle rect = PelteMex.Core.Common.AspectRect(frameWidth, frameHeight, hintSize.Width, hintSize.Height);

			var renderer = new EmfSkiaRenderer();
			using SKBitmap bitmap = renderer.Render(metafileItem.Data, Math.Max(1, rect.Width), Math.Max(1, rect.Height));
			// Unsupported records are logged even when rendering succeeds, because the result may
			// be missing parts.
			if (renderer.Unsupported.Count > 0)
			{
				_logger?.LogWarning("Embedded metafile art used unsupported records: {Records}.", string.Join(", ", renderer.Unsupported));
			}
			// Blank output counts as a failure, so the placeholder symbol is used instead of empty
			// art.
			if (bitmap == null || IsFullyTransparent(bitmap))
			{
				// Nothing visible was rendered: let the caller fall back rather than importing blank art.
				_logger?.LogWarning("Embedded metafile art rendered nothing visible; using the placeholder symbol.");
				return null;
			}

			using SKData data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
			return ImageFactory.LoadFromData(data.ToArray());
		}

		/// <summary>True when every pixel of a freshly-decoded (BGRA) bitmap has alpha 0, i.e. nothing was drawn.</summary>
		private static bool IsFullyTransparent(SKBitmap bitmap)
		{
			// Decoded/rendered bitmaps are contiguous BGRA, so the alpha is every 4th byte starting at the third.
			ReadOnlySpan<byte> pixels = bitmap.GetPixelSpan();
			// This loop reads every fourth byte starting at index 3, which assumes four bytes per
			// pixel with alpha last and no padding between rows.
			for (int i = 3; i < pixels.Length; i += 4)
			{
				if (pixels[i] != 0)
				{
					return false;
				}
			}
			return true;
		}

		[SupportedOSPlatform("windows6.1")]
		private static SystemDrawingAtomImage CreateRasterizedMetafileImage(TitanMetafileItem metafileItem, Metafile metafile)
		{
			Size targetSize = GetMetafileRasterSize(metafileItem, metafile.Width, metafile.Height);

			Bitmap targetImage = ImageHelper.ResizeImage(
				metafile,
				targetSize.Width,
				targetSize.Height,
				ImgSizeFlags.KeepAspect,
				null);
			return targetImage != null ? new SystemDrawingAtomImage(targetImage) : null;
		}

		private static Size GetMetafileRasterSize(TitanMetafileItem metafileItem, int naturalWidth, int naturalHeight)
		{
			// The view bounding box is the preferred size. If either side is 1 or less, each side
			// is raised to at least the natural size.
			int targetWidth = Math.Max(1, metafileItem?.ViewBoundingBox.Width ?? 0);
			int targetHeight = Math.Max(1, metafileItem?.ViewBoundingBox.Height ?? 0);
			if (targetWidth <= 1 || targetHeight <= 1)
			{
				// For example, a 0 by 50 box with a natural size of 300 by 200 gives 300 by 200.
				targetWidth = Math.Max(targetWidth, naturalWidth);
				targetHeight = Math.Max(targetHeight, naturalHeight);
			}

			// The longer side is capped at 2048 while keeping the aspect ratio. For example, 4096
			// by 1024 gives a ratio of 0.5 and a result of 2048 by 512.
			const int maxSize = 2048;
			if (targetWidth > maxSize || targetHeight > maxSize)
			{
				double ratio = Math.Min((double)maxSize / targetWidth, (double)maxSize / targetHeight);
				// Each side stays at least 1 after scaling, even for very thin images.
				targetWidth = Math.Max(1, (int)Math.Round(targetWidth * ratio));
				targetHeight = Math.Max(1, (int)Math.Round(targetHeight * ratio));
			}

			return new Size(targetWidth, targetHeight);
		}

		/// <summary>
		/// Count the unique colors in bitmap.
		/// </summary>
		/// <param name="bitmapItem">The bitmap to be analyzed</param>
		/// <param name="colorCountThreshold">How many colors we should count before knowing the bitmap is not transparent on all sides</param>
		/// <returns>Return the number of colors in bitmap</returns>
		[SupportedOSPlatform("windows6.1")]
		public int CountColors(TitanBitmapItem bitmapItem, int colorCountThreshold)
		{
			int colorCount;
			using (MemoryStream memoryStream = new MemoryStream(bitmapItem.GetBmpBuffer()))
			{
				using (Bitmap bitmap = new Bitmap(memoryStream))
				{
					colorCount = CountColors(bitmap, colorCountThreshold);
				}
			}
			return colorCount;
		}

		/// <summary>
		/// Count the unique colors in bitmapImage. Stop counting and return the count if colorCountThreshold is reached.
		/// </summary>
		/// <param name="bitmap">The bitmap to be analyzed</param>
		/// <param name="colorCountThreshold">How many colors we should count before knowing the bitmap is not transparent on all sides</param>
		/// <returns>The number of colors counted</returns>
		[SupportedOSPlatform("windows6.1")]
		public int CountColors(Bitmap bitmap, int colorCountThreshold)
		{
			// Palette images return the palette size without scanning any pixels, even if some
			// entries are unused.
			if (bitmap.Palette != null && bitmap.Palette.Entries != null && bitmap.Palette.Entries.Length > 0)
			{
				return bitmap.Palette.Entries.Length;
			}
			Dictionary<System.Drawing.Color, int> dictionary = new Dictionary<System.Drawing.Color, int>();
			// Every second row and column is sampled, so about a quarter of the pixels are read. A
			// 100 by 100 bitmap reads 2,500 pixels, and colours that appear only on skipped pixels
			// are not counted.
			int step = 2;
			for (int i = 0; i < bitmap.Height; i += step)
			{
				for (int j = 0; j < bitmap.Width; j += step)
				{
					System.Drawing.Color pixel = bitmap.GetPixel(j, i);
					// Fully transparent pixels are not counted as colours.
					if (pixel.A != 0)
					{
						int count;
						if (dictionary.TryGetValue(pixel, out count))
						{
							count++;
							dictionary[pixel] = count;
						}
						else
						{
							dictionary.Add(pixel, 1);
							// Counting stops as soon as the threshold is reached, so the result
							// never exceeds the threshold on this path. A threshold of 1 returns
							// at the first opaque pixel.
							if (dictionary.Count >= colorCountThreshold)
							{
								return dictionary.Count;
							}
						}
					}
				}
			}
			return dictionary.Count;
		}

		/// <summary>
		/// Converts a single Titan action to script expression(s).
		/// </summary>
		/// <param name="titanAction">The action for conversion</param>
		/// <param name="titanActionList">The action list to which titanAction belongs</param>
		/// <param name="titanButton">The button that has the actions.</param>
		/// <param name="titanBoard">The board for which actions are being exported.</param>
		/// <returns>A list of script expressions in string form</returns>
		public List<string> ExportAction(TitanAction titanAction, List<TitanAction> titanActionList, TitanButton titanButton, TitanBoard titanBoard)
		{
			string extraChar = null;
			List<string> list = new List<string>();
			TitanActionEnum actionType = titanAction.ActionType;
			switch (actionType)
			{
				case TitanActionEnum.Speak:
				case TitanActionEnum.PauseSpeech:
				case TitanActionEnum.CancelSpeech:
				case TitanActionEnum.SpeakFile:
				case TitanActionEnum.ReadWithHighlighting:
					{
						list = ExportActionSpeech(titanAction, titanButton, titanBoard);
						break;
					}
				case TitanActionEnum.Type:
				case TitanActionEnum.WriteText:
					{
						list = ExportActionInsert(titanAction, titanButton, titanBoard);
						break;
					}
				// These action types produce no script at all. An empty list also skips the block
				// handling below.
				case TitanActionEnum.Unknown:
				case TitanActionEnum.PreviewText:
				case TitanActionEnum.PreviewSpoken:
				case TitanActionEnum.PreviewSound:
					break;
				case TitanActionEnum.ChangeBoard:
				case TitanActionEnum.Return:
				case TitanActionEnum.SetBookmark:
				case TitanActionEnum.ReturnToBookmark:
				case TitanActionEnum.PopUpBoard:
				case TitanActionEnum.ChangeBoardForward:
				case TitanActionEnum.ChangeBoardBack:
					{
						list = ExportActionNavigation(titanAction, titanButton, titanBoard);
						break;
					}
				case TitanActionEnum.Cut:
				case TitanActionEnum.Copy:
				case TitanActionEnum.Paste:
				case TitanActionEnum.Delete:
				case TitanActionEnum.Clear:
				case TitanActionEnum.SelectAll:
				case TitanActionEnum.SayMessageDisplay:
				case TitanActionEnum.PrintMessageDisplay:
				case TitanActionEnum.MoveUp:
				case TitanActionEnum.MoveDown:
				case TitanActionEnum.ScrollUp:
				case TitanActionEnum.ScrollDown:
				case TitanActionEnum.LeftChar:
				case TitanActionEnum.LeftWord:
				case TitanActionEnum.LeftSentence:
				case TitanActionEnum.LeftReturn:
				case TitanActionEnum.LeftBegin:
				case TitanActionEnum.RightChar:
				case TitanActionEnum.RightWord:
				case TitanActionEnum.RightSentence:
				case TitanActionEnum.RightReturn:
				case TitanActionEnum.RightEnd:
				case TitanActionEnum.SelectLeftChar:
				case TitanActionEnum.SelectLeftWord:
				case TitanActionEnum.SelectLeftSentence:
				case TitanActionEnum.SelectLeftReturn:
				case TitanActionEnum.SelectLeftBegin:
				case TitanActionEnum.SelectRightChar:
				case TitanActionEnum.SelectRightWord:
				case TitanActionEnum.SelectRightSentence:
				case TitanActionEnum.SelectRightReturn:
				case TitanActionEnum.SelectRightEnd:
				case TitanActionEnum.RetractLeftChar:
				case TitanActionEnum.RetractLeftWord:
				case TitanActionEnum.RetractLeftSentence:
				case TitanActionEnum.RetractLeftReturn:
				case TitanActionEnum.RetractRightChar:
				case TitanActionEnum.RetractRightWord:
				case TitanActionEnum.RetractRightSentence:
				case TitanActionEnum.RetractRightReturn:
				case TitanActionEnum.SaySelection:
				case TitanActionEnum.RemoveLast:
					{
						list = ExportActionMessageDisplay(titanAction, titanButton, titanBoard);
						break;
					}
				case TitanActionEnum.PlaySound:
				case TitanActionEnum.PlayMovie:
					{
						list = ExportActionMedia(titanAction, titanButton, titanBoard);
						break;
					}
				case TitanActionEnum.SendInfrared:
				case TitanActionEnum.SendX10:
				case TitanActionEnum.SendTash:
				case TitanActionEnum.SendGewa:
				case TitanActionEnum.EnqueueInfrared:
				case TitanActionEnum.FlushInfraredQueue:
				case TitanActionEnum.ClearInfraredQueue:
					{
						list = ExportActionInfrared(titanAction, titanButton, titanBoard);
						break;
					}
				case TitanActionEnum.AssignVariable:
				case TitanActionEnum.AssignFromDisplay:
				case TitanActionEnum.SpeakVariable:
				case TitanActionEnum.DisplayVariable:
				case TitanActionEnum.Delay:
				case TitanActionEnum.AdjustVariable:
				case TitanActionEnum.RunMacro:
				case TitanActionEnum.Comment:
				case TitanActionEnum.ReadVariables:
				case TitanActionEnum.WriteVariable:
					{
						list = ExportActionProgramming(titanAction, titanButton, titanBoard);
						break;
					}
				case TitanActionEnum.Random:
				case TitanActionEnum.EndRandom:
				case TitanActionEnum.If:
				case TitanActionEnum.ElseIf:
				case TitanActionEnum.EndIf:
				case TitanActionEnum.Otherwise:
					{
						list = ExportActionBlock(titanAction, titanButton, titanBoard);
						break;
					}
				case TitanActionEnum.CapsNext:
				case TitanActionEnum.CapsOn:
				case TitanActionEnum.CapsOff:
				case TitanActionEnum.NormalVolumeUp:
				case TitanActionEnum.NormalVolumeDown:
				case TitanActionEnum.AccessMethod:
				case TitanActionEnum.RestToggle:
				case TitanActionEnum.PredictionToggle:
				case TitanActionEnum.ExpandAbbreviation:
				case TitanActionEnum.ShortcutSetting:
				case TitanActionEnum.PreviewVolumeUp:
				case TitanActionEnum.PreviewVolumeDown:
				case TitanActionEnum.Voice1:
				case TitanActionEnum.Voice2:
				case TitanActionEnum.Voice3:
				case TitanActionEnum.Voice4:
				case TitanActionEnum.UseLoudSettings:
				case TitanActionEnum.UseSoftSettings:
				case TitanActionEnum.ResetStopwatch:
				case TitanActionEnum.LockBoard:
					{
						list = ExportActionSettings(titanAction, titanButton, titanBoard);
						break;
					}
				case TitanActionEnum.Quit:
				case TitanActionEnum.Shutdown:
				case TitanActionEnum.LaunchApplication:
				case TitanActionEnum.Design:
				case TitanActionEnum.Hibernate:
				case TitanActionEnum.Restart:
				case TitanActionEnum.PrintBoard:
				case TitanActionEnum.SetBrightness:
					{
						list = ExportActionSystem(titanAction, titanButton, titanBoard);
						break;
					}
				case TitanActionEnum.DisplayToQuickText:
				case TitanActionEnum.QuickTextToDisplay:
				case TitanActionEnum.QuickText:
				case TitanActionEnum.QuickSpeak:
				case TitanActionEnum.QuickDay:
				case TitanActionEnum.QuickDate:
				case TitanActionEnum.QuickTime:
				case TitanActionEnum.QuickMessageFileName:
				case TitanActionEnum.VariableToQuickText:
				case TitanActionEnum.ButtonSpeak:
				case TitanActionEnum.ButtonDisplay:
				case TitanActionEnum.QuickType:
				case TitanActionEnum.QuickPicture:
				case TitanActionEnum.CopyToQuickPicture:
				case TitanActionEnum.QuickRecord:
				case TitanActionEnum.SetQuickRecord:
					{
						list = ExportActionQuick(titanAction, titanButton, titanBoard);
						break;
					}
				case TitanActionEnum.Picture:
				case TitanActionEnum.PictureSpeech:
				case TitanActionEnum.PictureSound:
				case TitanActionEnum.PictureMovie:
					{
						list = ExportActionPicture(titanAction, titanActionList, titanButton, titanBoard);
						break;
					}
				case TitanActionEnum.SetPicture:
				case TitanActionEnum.SetLabel:
				case TitanActionEnum.SetProperties:
				case TitanActionEnum.SetPosition:
					{
						list = ExportActionSet(titanAction, titanButton, titanBoard);
						break;
					}
				case TitanActionEnum.OpenMessageFile:
				case TitanActionEnum.SaveMessageFile:
				case TitanActionEnum.SaveMessageFileAs:
				case TitanActionEnum.DeleteMessageFile:
				case TitanActionEnum.OK:
				case TitanActionEnum.Cancel:
				case TitanActionEnum.NextFiles:
				case TitanActionEnum.PrevFiles:
				case TitanActionEnum.NewMessageFile:
					{
						list = ExportActionMessageFile(titanAction, titanButton, titanBoard);
						break;
					}
				case TitanActionEnum.X10:
				case TitanActionEnum.Animate:
				case TitanActionEnum.NotAButton:
				case TitanActionEnum.NotAGroup:
				case TitanActionEnum.SetName:
				case TitanActionEnum.SetSprite:
				case TitanActionEnum.SetTarget:
					{
						list = ExportActionLegacy(titanAction, titanButton, titanBoard);
						break;
					}
				case TitanActionEnum.Custom:
					// The custom action's string is appended as-is, after any other output.
					extraChar = titanAction.GetString();
					break;
				case TitanActionEnum.ReturnTrue:
					extraChar = "RETURN";
					break;
				case TitanActionEnum.ReturnFalse:
					// The two lines are added as one list entry, so they count as one statement in
					// the block check below.
					extraChar = "CancelDragDrop()\r\nRETURN";
					break;
				default:
					// Any action type not listed above stops the conversion rather than being
					// silently dropped.
					throw new Exception("Unknown action: " + titanAction.ActionType.ToString());
			}
			// The extra text always goes last, after anything a handler produced.
			if (extraChar != null)
			{
				list.Add(extraChar);
			}
			// Inside a dangerous block, an action that produced more than one statement must be
			// wrapped as a single option. The top block is replaced with RandomWithOption, and
			// from then on every non-empty output in that block starts with "OPTION".
			if (list.Count > 0 && InDangerousBlock)
			{
				if (list.Count > 1 && !InOptionBlock)
				{
					// The pop must come before the push so that the block stack keeps its depth.
					// Only the innermost block changes kind.
					PopBlock();
					PushBlock(TitanBlockEnum.RandomWithOption);
				}
				if (InOptionBlock)
				{
					list.Insert(0, "OPTION");
				}
			}
			return list;
		}
	}
}
