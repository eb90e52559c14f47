/*
 * Converts the buttons of a Titan board into Atlas atoms by walking each group's children
 * recursively and filling in one Atlas button at a time. The walk shares three pieces of state:
 * CurrentAtlasParent, CurrentAtlasButton and CurrentAtlasAtom. ExportGroup sends each child to an
 * export method by its type. ExportActionButton creates the Atlas button, attaches it to the
 * current parent, and then runs a fixed order of helpers that read and overwrite the button's
 * properties. Geometry helpers choose a layout from how centered the items are, and they convert
 * colors, dimensions, thicknesses and corner shapes. Features that have no Atlas equivalent are
 * recorded as warnings, grouped by warning type with the board paths where they occurred, and can
 * later be queried by level.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using Common.Base.DataTypes;
using PelteMex.LWData;
using PelteMex.Rubicon;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.Themes;

namespace PelteMex.TitanConverter {
	/// <summary>
	/// Core class for converting Titan syntax into Atlas syntax!
	/// </summary>
	public partial class AtlasPort : IAtlasPort {
		/// <summary>
		/// Takes a given TitanButton and generates atlas syntax, including all child buttons.
		/// </summary>
		/// <param name="parentButton"></param>
		/// <param name="titanBoard"></param>
		public void ExportGroup(TitanButton parentButton, TitanBoard titanBoard) {
			try {
				// The order of this list is the export order, and only its first entry decides the
				// group's scan type below.
				List<TitanButton> childList = GenerateChildList(parentButton, titanBoard, false);

				// If the parent button has a child button with nothing else, return
				if (parentButton != null && parentButton.ChildButton != null && childList.Count == 0) { return; }

				// Set the group's scan type, if it's sequence
				if (childList.Count > 0) { if (childList[0].InCustomSequence) { CurrentAtlasParent.GroupScanType = GroupScanType.Custom; } }

				// Cancellation is checked once per child. OperationCanceledException is rethrown,
				// and any other exception is passed on to the caller as well.
				foreach (TitanButton childButton in childList) {

					// _worker may be null, and then cancellation is never checked. The check runs
					// before each child, so a cancel stops further atoms from being added, but
					// atoms already exported stay attached.
					if (_worker != null) {
						if (_worker.CancellationPending) {
							throw new OperationCanceledException();
						}
					}

					// Action and Symbolate share one exporter, which picks the Atlas button type
					// itself. A button type not listed here exports nothing of its own, but its
					// children are still walked and progress still advances.
					switch (childButton.ButtonType) {
						case TitanButtonType.Message:
							ExportMessageDisplay(childButton, parentButton, titanBoard);
							break;
						case TitanButtonType.Preview:
							ExportPreviewDisplay(childButton, parentButton, titanBoard);
							break;
						case TitanButtonType.Action:
						case TitanButtonType.Symbolate:
							ExportActionButton(childButton, parentButton, titanBoard);
							break;
						case TitanButtonType.Prediction:
							ExportPredictionButton(childButton, parentButton, titanBoard);
							break;
					}

					// Nested buttons go into whatever CurrentAtlasButton holds after the dispatch
					// above. The previous parent is restored afterwards so that later siblings
					// attach to the same parent as this child.
					if (childButton.ChildButton != null) {
						AtomOpen parent = CurrentAtlasParent;
						CurrentAtlasParent = CurrentAtlasButton;
						ExportGroup(childButton, titanBoard);
						CurrentAtlasParent = parent;
					}

					// Progress advances once per child at every depth, and for a nested child only
					// after its whole subtree is done.
					_progress.AdvanceBoardGroup();
				}
			}
			catch (OperationCanceledException) { throw; }
		}

		/// <summary>
		/// Starts from Regular and ORs in one flag per enabled option, so bold plus underline gives
		/// Bold | Underline.
		/// </summary>
		public AtomFontStyle GetFontStyle(TitanFont titanFont) {
			AtomFontStyle atlasFontStyle = AtomFontStyle.Regular;
			if (titanFont.UseBold) { atlasFontStyle |= AtomFontStyle.Bold; }
			if (titanFont.UseItalics) { atlasFontStyle |= AtomFontStyle.Italic; }
			if (titanFont.UseStrikeOut) { atlasFontStyle |= AtomFontStyle.Strikeout; }
			if (titanFont.UseUnderline) { atlasFontStyle |= AtomFontStyle.Underline; }
			return atlasFontStyle;
		}

		public FontDescr ExportFont(TitanFont titanFont) {
			// Titan exports are sometimes written with an empty face name, which means "Arial".
			string fontName = titanFont.Name;
			if (fontName == null || fontName.Length == 0) { fontName = "Arial"; }
			// The font size is passed through as is; it does not go through ConvertDimension.
			return new FontDescr(fontName, titanFont.Size, GetFontStyle(titanFont));
		}

		public void ExportBox(TitanButton titanButton, TitanButton parentButton, TitanBoard titanBoard) {
		}

		/// <summary>
		/// Picks one of four atom classes from IsFreeform and IsHotspot. The order of the steps
		/// that follow matters: ExportButtonType may overwrite the initial ButtonType, and the
		/// QuickLabel, clip and item branches at the end all read the final ButtonType.
		/// </summary>
		public void ExportActionButton(TitanButton titanButton, TitanButton parentButton, TitanBoard titanBoard) {
			// First! Let's make an atlas button and define it.
			if (titanButton.IsFreeform) {
				if (titanButton.IsHotspot) {
					FreeformHotspot freeformHotspot = new FreeformHotspot(this.LocalMainWindow);
					CurrentAtlasButton = freeformHotspot;
				}
				else {
					FreeformButton freeformButton = new FreeformButton(this.LocalMainWindow);
					CurrentAtlasButton = freeformButton;
				}
			}
			else {
				if (titanButton.IsHotspot) {
					Hotspot atlasHotspot = new Hotspot(this.LocalMainWindow);
					CurrentAtlasButton = atlasHotspot;
				}
				else {
					Button atlasButton = new Button(this.LocalMainWindow);
					CurrentAtlasButton = atlasButton;
				}
			}

			// Helpers such as ExportButtonName, ExportButtonRegion and ExportButtonScan write
			// through CurrentAtlasAtom, so it must point at this new button first.
			CurrentAtlasAtom = CurrentAtlasButton;

			// The button is attached before any of its properties are set, which requires
			// CurrentAtlasParent to be non-null.
			CurrentAtlasParent.AddChild(CurrentAtlasButton);

			// Define what kind of button we are.
			if (titanButton.ButtonType == TitanButtonType.Symbolate && SymbolateFidelityLevel < 50) {
				CurrentAtlasButton.ButtonType = ButtonType.Symbolate;
			}
			else {
				CurrentAtlasButton.ButtonType = ButtonType.Group;
				CurrentAtlasButton.LayoutType = AtomLayoutType.FreeForm;
			}

			// Can turn the Group or Symbolate chosen above into Standard with a SymbolLayout. It
			// changes nothing for targets or for buttons that have children.
			ExportButtonType(titanButton, titanBoard);

			// Rectangle is the default shape; ExportButtonStyle later replaces it for buttons that
			// are neither freeform nor hotspots.
			CurrentAtlasButton.Shape = ShapeType.Rectangle;

			ExportButtonName(titanButton, titanBoard);

			ExportButtonRegion(titanButton, parentButton);

			if (titanButton.IsHidden) { CurrentAtlasButton.Hidden = true; }

			// A parent is never selectable. An unselectable parent is also disabled and raises a
			// warning, while an unselectable leaf only loses selectability.
			if (titanButton.IsParent) {
				CurrentAtlasButton.Selectable = false;
				if (titanButton.IsUnselectable) {
					AddWarning(WarningTypeEnum.ScanUnselectable, titanBoard);
					CurrentAtlasButton.Disabled = true;
				}
			}
			else {
				if (titanButton.IsUnselectable) {
					CurrentAtlasButton.Selectable = false;
				}
			}

			// Hotspots don't get colors.
			if (titanButton.IsHotspot == false) {
				// Set graphics.
				ExportButtonGraphics(titanButton, titanBoard);
			}

			// Calls IsShadowedInAtlas with warnings enabled. ExportButtonGraphics passes false, so
			// each shadow warning is counted once per button.
			ExportButtonStyle(titanButton, titanBoard);

			// A movable button with the SpriteCloner flag is dragged as a copy; any other movable
			// button is moved.
			if (titanButton.IsMovable) { if (titanButton.HasFlag(TitanButtonFlag.SpriteCloner)) { CurrentAtlasButton.DragType = MovableObjectType.Copy; } else { CurrentAtlasButton.DragType = MovableObjectType.Move; } }

			if (titanButton.IsTarget) {
				CurrentAtlasButton.IsTarget = true;

				// With scripted centering, AutoCenter needs both the TargetCenter flag and a
				// target with no items of its own; otherwise the flag alone decides. Either way
				// this overwrites the LayoutType set earlier.
				if (AtlasPort.UseScriptedCentering)
				{
					if (titanButton.HasFlag(TitanButtonFlag.TargetCenter) && titanButton.ItemCount == 0)
						CurrentAtlasButton.LayoutType = AtomLayoutType.AutoCenter;
					else
						CurrentAtlasButton.LayoutType = AtomLayoutType.FreeForm;
				}
				else
				{
					if (titanButton.HasFlag(TitanButtonFlag.TargetCenter))
						CurrentAtlasButton.LayoutType = AtomLayoutType.AutoCenter;
					else
						CurrentAtlasButton.LayoutType = AtomLayoutType.FreeForm;
				}
			}

			// Button keys are not exported; they only add a warning.
			if (titanButton.HasButtonKey) { AddWarning(WarningTypeEnum.ButtonKey,titanBoard); }

			// Export Scan order.
			ExportButtonScan(titanButton, titanBoard);

			// Export Preview.
			ExportButtonPreview(titanButton, titanBoard);

			// Export QuickLabel.
			TitanAction quickLabelAction = GetSpecificAction(titanButton, TitanActionEnum.AnyQuickLabel);
			// When a QuickLabel action exists and Status is present, the QuickLabel export takes
			// precedence. A Symbolate button gets its marked-up text only when that path is not
			// taken.
			if((quickLabelAction != null) && (titanButton.Status != null)) {
				ExportQuickLabel(quickLabelAction, titanButton, titanBoard);
			}
			else if(CurrentAtlasButton.ButtonType == ButtonType.Symbolate) {
				ExportSymbolateButtonDetails(titanButton, titanBoard);
			}

			// Group and Symbolate content is fitted into the button.
			if (CurrentAtlasButton.ButtonType == ButtonType.Group || CurrentAtlasButton.ButtonType == ButtonType.Symbolate) { CurrentAtlasButton.ClipContent = ThemeClipContent.Fit; }

			// A Standard button takes its text and symbol from its first items, and a Group
			// exports its items as child atoms. A Symbolate button gets neither, because its
			// content is the marked-up text built earlier.
			if (CurrentAtlasButton.ButtonType == ButtonType.Standard) {
				ExportNormalButton(titanButton, titanBoard);
			}
			else if (CurrentAtlasButton.ButtonType == ButtonType.Group) {
				// Export slots.
				ExportButtonItems(titanButton, titanBoard);
			}

			// Export actions.
			ExportButtonActions( titanButton, titanBoard );
		}

		/// <summary>
		/// Every early return leaves ButtonType as ExportActionButton set it, and only the listed
		/// cases switch to Standard. An empty button always becomes Standard with TopCenter.
		/// Freeform buttons, buttons with more than two items, and fidelity level 100 stay as they
		/// are.
		/// </summary>
		public void ExportButtonType(TitanButton titanButton, TitanBoard titanBoard) {
			if (titanButton.IsTarget) {
				return;
			}
			if (titanButton.ChildButton != null) {
				return;
			}

			if (titanButton.ItemCount == 0) {
				CurrentAtlasButton.ButtonType = ButtonType.Standard;
				CurrentAtlasButton.SymbolLayout = SmartSymLayout.TopCenter;
				return;
			}
			if (titanButton.IsFreeform) {
				return;
			}
			if (titanButton.ItemCount > 2) {
				return;
			}
			if (FidelityLevel == 100) {
				return;
			}
			// Above level 45, only single-item buttons are candidates. For example, at level 60
			// with two items the method returns, while at level 40 two items go on to be checked.
			if (((FidelityLevel > 45)) && (titanButton.ItemCount != 1)) {
				return;
			}

			TitanTextItem textItem1 = titanButton.GetTextItem(0);
			TitanTextItem textItem2 = titanButton.GetTextItem(1);

			TitanItem graphicItem = titanButton.GetGraphicItem(0);

			if (titanButton.ItemCount == 1) {
				if (textItem1 != null) {
					// A single text item must be vertically centered, and it becomes
					// LabelOnlyCenter only when it is horizontally centered as well. Any other
					// alignment keeps the current type.
					if (IsTitanItemCenteredVertically(textItem1, titanButton) == false) {
						return;
					}
					if (IsTitanItemCenteredHorizontally(textItem1, titanButton) == true) {
						// All text, centered
						CurrentAtlasButton.ButtonType = ButtonType.Standard;
						CurrentAtlasButton.SymbolLayout = SmartSymLayout.LabelOnlyCenter;
						return;
					}
					else {
						if (textItem1.HorizontalAlign == StringAlignment.Near) {
							return;
						}
						else if (textItem1.HorizontalAlign == StringAlignment.Far) {
							return;
						}
					}
				}
				else if (graphicItem != null) {
					// A single graphic becomes SymbolOnly only when it is centered both ways.
					if (IsTitanItemCenteredVertically(graphicItem, titanButton) == false) {
						// One graphic not centered vertically
						return;
					}
					if (IsTitanItemCenteredHorizontally(graphicItem, titanButton) == false) {
						// One graphic not centered horizontally
						return;
					}
					// One graphic centered in both directions
					CurrentAtlasButton.ButtonType = ButtonType.Standard;
					CurrentAtlasButton.SymbolLayout = SmartSymLayout.SymbolOnly;
					return;
				}
			}
			else if (titanButton.ItemCount == 2) {
				if ((textItem1 != null) && (textItem2 != null)) {
					// All text
					return;
				}
				// Text plus a graphic needs both items horizontally centered and the two stacked
				// vertically, allowing up to 10000 units of overlap. For example, a graphic with
				// top 50000 and text with bottom 55000 still counts as text above the graphic.
				if ((textItem1 != null) && (graphicItem != null)) {
					if (IsTitanItemCenteredHorizontally(textItem1, titanButton) == false) {
						return;
					}
					if (IsTitanItemCenteredHorizontally(graphicItem, titanButton) == false) {
						return;
					}
					if ((textItem1.BoundingBox.Bottom < (graphicItem.BoundingBox.Top + 10000)) || (textItem1.BoundingBox.Top > (graphicItem.BoundingBox.Bottom - 10000))) {
						// one above the other if not overlapping!
					}
					else {
						return;
					}

					CurrentAtlasButton.ButtonType = ButtonType.Standard;
					// The layout is chosen by which item's top edge is smaller: text higher gives
					// TopCenter, otherwise BottomCenter.
					if (textItem1.BoundingBox.Top < graphicItem.BoundingBox.Top) {
						CurrentAtlasButton.SymbolLayout = SmartSymLayout.TopCenter;
					}
					else {
						CurrentAtlasButton.SymbolLayout = SmartSymLayout.BottomCenter;
					}
					return;
				}
			}
			else {
				// Three elements!
				if ((textItem1 != null) && (textItem2 != null) && (graphicItem != null)) {
					if (IsTitanItemCenteredHorizontally(textItem1, titanButton) == false) {
						return;
					}
					if (IsTitanItemCenteredHorizontally(textItem2, titanButton) == false) {
						return;
					}
					CurrentAtlasButton.ButtonType = ButtonType.Standard;
					CurrentAtlasButton.SymbolLayout = SmartSymLayout.TopCenter;
				}
			}
		}

		/// <summary>
		/// Returns true when the offset between the item and the button's horizontal center is
		/// within ±10000 inclusive. For a graphic, its center is used: button Left 0, Width 100000
		/// gives center 50000, and graphic Left 30000, Width 40000 gives center 50000, so the
		/// offset is 0 and the result is true.
		/// </summary>
		private bool IsTitanItemCenteredHorizontally(TitanItem titanItem, TitanButton titanButton) {
			int relativeCenter = 500000;
			if (titanItem is TitanTextItem) {
				TitanTextItem titanText = (TitanTextItem)titanItem;
				// For center-aligned text, the text box's Left edge is compared with the button
				// center. Text with any other alignment keeps 500000, which is outside the
				// tolerance, so the result is false.
				if (titanText.HorizontalAlign == StringAlignment.Center) {
					relativeCenter = titanText.BoundingBox.Left - (titanButton.BoundingBox.Left + (titanButton.BoundingBox.Width / 2));
				}
			}
			else {
				relativeCenter = (titanItem.BoundingBox.Left + (titanItem.BoundingBox.Width / 2)) - (titanButton.BoundingBox.Left + (titanButton.BoundingBox.Width / 2));
			}
			if (relativeCenter < -10000 || relativeCenter > 10000) { return false; }
			return true;
		}

		private bool IsTitanItemCenteredVertically(TitanItem titanItem, TitanButton titanButton) {
			int relativeCenter = 500000;
			if (titanItem is TitanTextItem) {
				// Compares vertical centers within ±10000. For example, button Top 0, Height 60000
				// gives center 30000, and item Top 20000, Height 16000 gives center 28000, an
				// offset of -2000, so the result is true. Text and graphics use the same formula.
				relativeCenter = (titanItem.BoundingBox.Top + (titanItem.BoundingBox.Height / 2)) - (titanButton.BoundingBox.Top + (titanButton.BoundingBox.Height / 2));
			}
			else {
				relativeCenter = (titanItem.BoundingBox.Top + (titanItem.BoundingBox.Height / 2)) - (titanButton.BoundingBox.Top + (titanButton.BoundingBox.Height / 2));
			}
			if (relativeCenter < -10000 || relativeCenter > 10000) { return false; }
			return true;
		}

		/// <summary>
		/// Sets object properties on CurrentAtlasButton to define a normal button with a symbol and/or text. Supports only one Titan text object and one Titan image.
		/// </summary>
		/// <param name="titanButton"></param>
		/// <param name="titanBoard"></param>
		public void ExportNormalButton(TitanButton titanButton, TitanBoard titanBoard) {
			// Get text...
			TitanTextItem textItem = titanButton.GetFirstTextItem();
			// The first text item supplies the converted markup text, its color, and its font.
			if (textItem != null) {
				string atlasButtonText = ConvertTitanTextToAtlasText(textItem.Text, titanButton, titanBoard);
				CurrentAtlasButton.MarkedUpText = atlasButtonText;
				CurrentAtlasButton.TextColor = ConvertColor(textItem.ItemColor);
				CurrentAtlasButton.Font = ExportFont(textItem.Font);
			}

			// The second text item is converted but not used.
			textItem = titanButton.GetTextItem(1);
			if (textItem != null) {
				ConvertTitanTextToAtlasText(textItem.Text, titanButton, titanBoard);
			}

			// Get symbol...
			TitanItem atlasTitanItem = titanButton.GetFirstGraphicItem();
			// The first graphic becomes the symbol. The SymbolLayout that places it was chosen
			// earlier by ExportButtonType.
			if (atlasTitanItem != null) {
				SymbolReference symbolRef = CreateSymbolRef(atlasTitanItem);
				CurrentAtlasButton.SymbolRef = symbolRef;
			}

			CurrentAtlasButton.SymbolLayout = CurrentAtlasButton.SymbolLayout;
		}

		/// <summary>
		/// Sets object properties on CurrentAtlasButton to define a symbolate button with text.
		/// </summary>
		/// <param name="titanButton"></param>
		/// <param name="titanBoard"></param>
		public void ExportSymbolateButtonDetails(TitanButton titanButton, TitanBoard titanBoard) {
			// Builds Symbolate properties from the button's Status, then walks the items to build
			// markup. Each text item may be followed by a bitmap or metafile item, which is
			// consumed as that word's symbol.
			TitanSymbolateInfo symbolateInfo = titanButton.Status.SymbolateInfo;
			SymbolateProperties atlasSymbolateInfo = new SymbolateProperties();
			// The graphic height is scaled with ConvertDimension, unlike the font size.
			atlasSymbolateInfo.Height = ConvertDimension(symbolateInfo.GraphicHeight);
			atlasSymbolateInfo.Location = symbolateInfo.TextOnBottom ? SymbolateLocation.OnBottom : SymbolateLocation.OnTop;
			atlasSymbolateInfo.SymbolateWhat = SymbolateWordType.All;
			if(symbolateInfo.UseFixedWidth) { atlasSymbolateInfo.SymsAllSameWidth = true; }
			CurrentAtlasButton.SymbolateProps = atlasSymbolateInfo;
			FontDescr fontDesc = ExportFont(titanButton.Status.Font);
			CurrentAtlasButton.PropertyFont = fontDesc;
			// Near maps to Left, Far maps to Right, and any other alignment maps to Center. The
			// paragraph tag below uses the same mapping.
			if (symbolateInfo.HorizontalAlign == StringAlignment.Near) {
				CurrentAtlasButton.HorzJust = PelteMex.Core.HorizontalJust.Left;
			}
			else if (symbolateInfo.HorizontalAlign == StringAlignment.Far) {
				CurrentAtlasButton.HorzJust = PelteMex.Core.HorizontalJust.Right;
			}
			else {
				CurrentAtlasButton.HorzJust = PelteMex.Core.HorizontalJust.Center;
			}
			CurrentAtlasButton.VertJust = PelteMex.Core.VerticalJust.Top;
			CurrentAtlasButton.PropertyTextColor = ConvertColor(titanButton.Status.Color);

			StringBuilder symbolString = new StringBuilder(100);
			// For items [text "Hi", graphic, text "there"]: the first pass emits "Hi" with the
			// graphic's identifier and then a spacer, and the index skips past the graphic. The
			// next pass emits "there" with symbol '::'.
			for (int itemIndex = 0; itemIndex < titanButton.ItemCount; ++itemIndex) {
				TitanTextItem textItem = titanButton.ItemList[itemIndex] as TitanTextItem;
				TitanItem graphicItem = null;

				if (itemIndex + 1 < titanButton.ItemCount) {
					graphicItem = titanButton.ItemList[itemIndex + 1];
					// Only metafile or bitmap items count as graphics. Any other item is left in
					// place for the next pass of the loop.
					if ((graphicItem as TitanMetafileItem) == null && (graphicItem as TitanBitmapItem) == null) { graphicItem = null; }
					if (graphicItem != null) {
						itemIndex++;
					}
				}
				TitanTextItem nextTextItem = null;
				if (itemIndex + 1 < titanButton.ItemCount) {
					nextTextItem = titanButton.ItemList[itemIndex + 1] as TitanTextItem;
				}

				// Single quotes are escaped because the label is written inside '...' in the
				// markup.
				string label = textItem.Text.Replace("'", @"\'");
				string imageType = "::";
				if (graphicItem != null) {
					imageType = GetSymbolIdentifier(graphicItem);
					// When the symbol identifier is empty or starts with "IMAGE:", a symbol
					// reference is created from the item and its identifier is used instead.
					if (string.IsNullOrEmpty(imageType) || imageType.StartsWith("IMAGE:")) {
						SymbolReference symbolRef = CreateSymbolRef(graphicItem);
						imageType = symbolRef.Identifier;
					}
				}

				// A text consisting of exactly "\n" becomes a paragraph tag rather than a button.
				if (label == "\n") {
					// "paralead" to specify a paragraph break
					string justification = "center";
					if (symbolateInfo.HorizontalAlign == StringAlignment.Near) {
						justification = "left";
					}
					else if (symbolateInfo.HorizontalAlign == StringAlignment.Far) {
						justification = "right";
					}
					symbolString.AppendFormat(@"{{:p just={0} indent=0 linelead=1 paralead=1}}", justification);
				}
				else {
					bool foundColor = false;
					// A word whose color differs from the Status color is wrapped in a color tag,
					// followed by a tag that restores the Status color. Both tags use alpha 255.
					if (textItem.ItemColor != titanButton.Status.Color) {
						Color color = ConvertColor(textItem.ItemColor);
						symbolString.AppendFormat(@"{{:color=255,{0},{1},{2}}}", color.R, color.G, color.B);
						foundColor = true;
					}
					symbolString.AppendFormat(@"{{:button label='{0}' symbol='{1}'}}", label, imageType);
					if (foundColor) {
						Color color = ConvertColor(titanButton.Status.Color);
						symbolString.AppendFormat(@"{{:color=255,{0},{1},{2}}}", color.R, color.G, color.B);
					}
				}
				// A blank spacer button separates consecutive words, but none is added before a
				// paragraph break.
				if (nextTextItem != null) {
					if (((nextTextItem.Text != "\n"))) {
						symbolString.Append(@"{:button label=' ' symbol='::'}");
					}
				}
			}

			// Top = FontSize * LineBuffer
			FontUtil fontUtil = new FontUtil();
			int height = fontUtil.GetLineHeight(titanButton.Status.Font, _textMeasurementService);
			// LineBuffer is divided by 100000 and multiplied by the line height, then rounded by
			// adding 0.5 and truncating. For example, LineBuffer 50000 with height 25 gives 12.5 +
			// 0.5, which is 13.
			int lineSpace = (int)(((symbolateInfo.LineBuffer / 100000d) * height) + 0.5);
			CurrentAtlasButton.PropertyLineLeading = lineSpace;
			CurrentAtlasButton.MarkedUpText = symbolString.ToString();
		}

		/// <summary>
		/// Sets the Atlas name from the Titan button name.
		/// </summary>
		/// <param name="titanButton"></param>
		/// <param name="titanBoard"></param>
		public void ExportButtonName(TitanButton titanButton, TitanBoard titanBoard) {
			// The name is copied unchanged onto CurrentAtlasAtom, not onto CurrentAtlasButton.
			CurrentAtlasAtom.Name = titanButton.Name;
		}

		/// <summary>
		/// Sets the Atlas bounding box of a button.
		/// </summary>
		/// <param name="titanButton"></param>
		/// <param name="parentButton"></param>
		public void ExportButtonRegion(TitanButton titanButton, TitanButton parentButton) {
			// Inside a parent, the position is relative to the parent's view box minus the
			// client-rect offset of CurrentAtlasParent. For example, left 12000, parent left 10000
			// and client left 500 give 1500. Width and height are not scaled.
			if (parentButton != null) {
				int clientLeft = 0;
				int clientTop = 0;
				if (CurrentAtlasParent != null) {
					clientLeft = CurrentAtlasParent.ClientRect.Left;
					clientTop = CurrentAtlasParent.ClientRect.Top;
				}
				CurrentAtlasAtom.BoundingBox = new Rectangle(titanButton.ViewBoundingBox.Left - parentButton.ViewBoundingBox.Left - clientLeft,
															titanButton.ViewBoundingBox.Top - parentButton.ViewBoundingBox.Top - clientTop,
															titanButton.ViewBoundingBox.Width,
															titanButton.ViewBoundingBox.Height);
			}
			else {
				// Top-level buttons are placed relative to _divideOrigin instead.
				CurrentAtlasAtom.BoundingBox = new Rectangle(titanButton.ViewBoundingBox.Left - _divideOrigin.X,
															titanButton.ViewBoundingBox.Top - _divideOrigin.Y,
															titanButton.ViewBoundingBox.Width,
															titanButton.ViewBoundingBox.Height);
			}
		}

		/// <summary>
		/// Sets the Atlas bounding box of an item.
		/// </summary>
		/// <param name="titanItem"></param>
		/// <param name="parentButton"></param>
		public void ExportItemRegion(TitanItem titanItem, TitanButton parentButton) {
			Rectangle titanBoundingBox = titanItem.ViewBoundingBox;
			// Negative sizes are flipped so the rectangle stays the same area. For example, X 100
			// with Width -40 becomes X 60 with Width 40.
			if (titanBoundingBox.Width < 0 || titanBoundingBox.Height < 0) {
				int itemLeft = titanBoundingBox.X;
				int itemTop = titanBoundingBox.Y;
				int itemWidth = titanBoundingBox.Width;
				if (itemWidth < 0) {
					itemLeft += itemWidth;
					itemWidth = -itemWidth;
				}
				int itemHeight = titanBoundingBox.Height;
				if (itemHeight < 0) {
					itemTop += itemHeight;
					itemHeight = -itemHeight;
				}
				titanBoundingBox = new Rectangle(itemLeft, itemTop, itemWidth, itemHeight);
			}
			if (parentButton != null) {
				int clientLeft = 0;
				int clientTop = 0;
				// Items sit inside the current button, so its client rect is used here, whereas
				// ExportButtonRegion uses CurrentAtlasParent's.
				if(CurrentAtlasButton != null) {
					clientLeft = CurrentAtlasButton.ClientRect.Left;
					clientTop = CurrentAtlasButton.ClientRect.Top;
				}
				CurrentAtlasAtom.BoundingBox = new Rectangle(titanBoundingBox.Left - parentButton.ViewBoundingBox.Left - clientLeft,
															titanBoundingBox.Top - parentButton.ViewBoundingBox.Top - clientTop,
															titanBoundingBox.Width, titanBoundingBox.Height);
			}
			else {
				// Without a parent, the normalized box is used directly, with no _divideOrigin
				// shift.
				CurrentAtlasAtom.BoundingBox = titanBoundingBox;
			}
		}

		/// <summary>
		/// Turns a Titan color into an opaque Color.
		/// </summary>
		/// <param name="titanColor"></param>
		/// <returns></returns>
		public Color ConvertColor(uint titanColor) {
			// Forces the top byte to 0xff so the color is opaque. FromArgb reads the remaining
			// bits as red in bits 16–23, green in 8–15 and blue in 0–7. The unchecked cast is
			// needed because 0xff000000 exceeds int.MaxValue.
			return Color.FromArgb((int)titanColor | unchecked((int)0xff000000));
		}

		public int ConvertDimension(int titanDimension) {
			// Multiplies by Scale and truncates toward zero. For example, Scale 0.01 with 12345
			// gives 123.
			return (int)(Scale * titanDimension);
		}

		public int ConvertThickness(int titanThickness) {
			// The low bit is dropped here because ExportButtonGraphics reads an odd thickness as
			// the groove style.
			if (titanThickness % 2 == 1) {
				titanThickness--;
			}

			int atlasThickness = ConvertDimension(titanThickness);
			// A nonzero thickness that scales to zero is kept visible at 1. For example, 7 becomes
			// 6, scales to 0 at Scale 0.01, and ends up as 1.
			if (atlasThickness == 0 && titanThickness != 0) {
				atlasThickness = 1;
			}
			return atlasThickness;
		}

		/// <summary>
		/// Sets background color, border color, border style and border width.
		/// </summary>
		/// <param name="titanButton"></param>
		/// <param name="titanBoard"></param>
		public void ExportButtonGraphics(TitanButton titanButton, TitanBoard titanBoard) {
			if (titanButton.IsTransparent) {
				CurrentAtlasButton.BgColor = Color.Transparent;
			}
			else {
				CurrentAtlasButton.BgColor = ConvertColor(titanButton.BodyColor);
			}

			// Warnings are off here; ExportButtonStyle raises the shadow warnings. A shadowed
			// button keeps its default border color and width.
			bool isShadowed = IsShadowedInAtlas(titanButton, titanBoard, false);
			if (!isShadowed) {
				CurrentAtlasButton.BorderColor = ConvertColor(titanButton.BorderColor);
			}
			// The groove style is set from the odd bit even when the button is shadowed.
			if (titanButton.Thickness % 2 == 1) {
				CurrentAtlasButton.BorderStyle = ThemeLineStyle.LineGroove;
			}
			if (!isShadowed) {
				int atlasBorderWidth = ConvertThickness(titanButton.Thickness);
				CurrentAtlasButton.BorderWidth = atlasBorderWidth;
				// A zero width becomes a transparent border of width 1.
				if (atlasBorderWidth == 0) {
					CurrentAtlasButton.BorderColor = Color.Transparent;
					CurrentAtlasButton.BorderWidth = 1;
				}
			}
		}

		/// <summary>
		/// Returns true only for a shadowed button with square corners whose thickness is within
		/// 1500 of one tenth of its smaller side. For example, a box of 80000×50000 gives min(8000,
		/// 5000) = 5000; thickness 4000 has a difference of 1000, so it is shadowed, while
		/// thickness 7000 has a difference of 2000, so it is not.
		/// </summary>
		public bool IsShadowedInAtlas(TitanButton titanButton, TitanBoard titanBoard, bool addWarnings) {
			if (titanButton.IsShadowed == true) {
				if (titanButton.Corner != 0) {
					if (addWarnings) { AddWarning(WarningTypeEnum.ShadowRoundedness, titanBoard); }
					return false;
				}

				int shadowThickness = titanButton.BoundingBox.Width / 10;
				int shadowThickness2 = titanButton.BoundingBox.Height / 10;
				int diff = ((shadowThickness < shadowThickness2) ? shadowThickness : shadowThickness2) - titanButton.Thickness;
				if (diff < 0) { diff = -diff; }
				if (diff > 1500) {
					if (addWarnings) { AddWarning(WarningTypeEnum.ShadowThickness, titanBoard); }
					return false;
				}

				if (addWarnings) { AddWarning(WarningTypeEnum.ShadowColor, titanBoard); }

				return true;
			}
			return false;
		}

		/// <summary>
		/// A freeform button needs a FreeformButton atom; any other atom type throws. Each vertex
		/// is divided by the bounding box size so its coordinates become fractions of the box. The
		/// last Titan vertex is not copied, the first point gets type 128 and every later point
		/// gets type 1.
		/// </summary>
		public void ExportButtonStyle(TitanButton titanButton, TitanBoard titanBoard) {
			if (titanButton.IsFreeform) {
				FreeformButton atlasFreeformButton = CurrentAtlasButton as FreeformButton;
				if (atlasFreeformButton == null) { throw new InvalidOperationException("Trouble interpreting freeform button in ExportButtonStyle()"); }
				PointF[] points = new PointF[titanButton.VertexCount - 1];
				byte[] types = new byte[titanButton.VertexCount - 1];
				for (int vertexIndex = 0; vertexIndex < titanButton.VertexCount - 1; vertexIndex++) {
					PointF atlasVertex = new PointF();
					atlasVertex.X = (float)(titanButton.Vertices[vertexIndex].X) / (float)(titanButton.BoundingBox.Width);
					atlasVertex.Y = (float)(titanButton.Vertices[vertexIndex].Y) / (float)(titanButton.BoundingBox.Height);
					points[vertexIndex] = atlasVertex;
					if (vertexIndex == 0) { types[vertexIndex] = 128; } else { types[vertexIndex] = 1; }
				}
				PelteMex.Atom.VertexArray atlasVertexArray = new PelteMex.Atom.VertexArray();
				atlasVertexArray.SetArray(points, types);
				atlasFreeformButton.SetVerticies(atlasVertexArray);
				return;
			}
			if (titanButton.IsHotspot)
				return;

			// The shadow test runs before the corner tests, so a shadowed square button becomes
			// chiseled. A shadowed rounded button fails the test and falls through to the corner
			// checks.
			if (IsShadowedInAtlas(titanButton, titanBoard, true)) {
				CurrentAtlasButton.Shape = ShapeType.RectangleChiseledEdge;
				return;
			}
			// Corner thresholds: negative gives Circle, 0 gives Rectangle, up to 15300 gives
			// RoundedRect1, up to 20800 gives RoundedRect2, up to 52000 gives RoundedRect3, and
			// anything larger gives RoundedRect4. For example, 18000 gives RoundedRect2.
			if (titanButton.Corner < 0) {
				CurrentAtlasButton.Shape = ShapeType.Circle;
				return;
			}
			if (titanButton.Corner == 0) {
				CurrentAtlasButton.Shape = ShapeType.Rectangle;
				return;
			}
			if (titanButton.Corner <= 15300) {
				CurrentAtlasButton.Shape = ShapeType.RoundedRect1;
				return;
			}
			if (titanButton.Corner <= 20800) {
				CurrentAtlasButton.Shape = ShapeType.RoundedRect2;
				return;
			}
			if (titanButton.Corner <= 52000) {
				CurrentAtlasButton.Shape = ShapeType.RoundedRect3;
				return;
			}
			CurrentAtlasButton.Shape = ShapeType.RoundedRect4;
		}

		public void AddWarning(WarningTypeEnum warningType, TitanBoard titanBoard) {
			string boardPath = "Unknown";
			// A null board is recorded under "Unknown".
			if (titanBoard != null) { boardPath = titanBoard.FullPath; }
			AddWarning(warningType, boardPath);
		}

		/// <summary>
		/// Keeps one AtlasWarning per type, found by a linear search. A repeated type adds another
		/// incidence with this board path instead of a new entry.
		/// </summary>
		public void AddWarning(WarningTypeEnum warningType, string boardPath) {
			if (string.IsNullOrEmpty(boardPath)) { boardPath = "Unknown"; }
			foreach (AtlasWarning atlasWarning in WarningList) {
				if (atlasWarning.WarningType == warningType) {
					atlasWarning.AddIncidence(boardPath);
					return;
				}
			}
			AtlasWarning warning = new AtlasWarning(warningType, boardPath);
			WarningList.Add(warning);
		}

		public List<string> GetWarningKeys() {
			List<string> keys = new List<string>();
			foreach (AtlasWarning atlasWarning in WarningList) {
				// Only warnings whose level reaches WarningThreshold are reported, each by its
				// enum name.
				if (atlasWarning.GetLevel() >= WarningThreshold) {
					keys.Add(atlasWarning.WarningType.ToString());
				}
			}
			return keys;
		}

		public List<AtlasWarning> GetBoardWarningList(string boardPath) {
			List<AtlasWarning> warningList = new List<AtlasWarning>();
			foreach (AtlasWarning atlasWarning in WarningList) {
				// Matching is an exact path lookup in each warning's BoardPathList.
				if (atlasWarning.BoardPathList.Contains(boardPath)) {
					warningList.Add(atlasWarning);
				}
			}
			return warningList;
		}

		public int GetWarningCount(int level) {
			int count = 0;
			foreach (AtlasWarning atlasWarning in WarningList) {
				// Counts warnings whose level is at or above the given level; level is inclusive.
				if (atlasWarning.GetLevel() >= level) { count++; }
			}
			return count;
		}

		/// <summary>
		/// Sets the scan order and adds scan-related warnings.
		/// </summary>
		/// <param name="titanButton"></param>
		/// <param name="titanBoard"></param>
		public void ExportButtonScan(TitanButton titanButton, TitanBoard titanBoard) {
			if (CurrentAtlasAtom == null) {
				return;
			}

			// Sequence 0 only raises a warning. A nonzero sequence sets the scan order only for
			// selectable buttons, so unselectable ones keep their default order.
			if (titanButton.InCustomSequence) {
				if (titanButton.Sequence == 0) {
					// Sequence 0 is a special case, in that it's always out of sequence
					AddWarning(WarningTypeEnum.ScanOutOfSequence, titanBoard);
				}
				else if (!titanButton.IsUnselectable) {
					if (CurrentAtlasAtom != null) {
						CurrentAtlasAtom.ScanOrder = titanButton.Sequence;
					}
				}
			}

			if (titanButton.StopScanType != TitanStopScanType.None) {
				AddWarning(WarningTypeEnum.ScanPause, titanBoard);
			}

			if( titanButton.WhereNextButton != null ) {
				AddWarning(WarningTypeEnum.ScanWhereNext,titanBoard);
			}

			if (titanButton.IsParent) {
				// Not supported yet, so add a warning
				List<TitanAction> previewActions = this.GetSpecificActionList( titanButton, TitanActionEnum.AnyPreview );
				// Any action other than a preview on a parent raises a warning. For example, 3
				// actions with 1 preview leave 2, so the warning is added.
				if ((titanButton.ActionCount - previewActions.Count) > 0) {
					this.AddWarning(WarningTypeEnum.ScanAction, titanBoard);
				}
			}
		}

		public void ExportButtonStatus(TitanButton titanButton, TitanBoard titanBoard) {
			if (titanButton.Status == null) { return; }

			ExportFont(titanButton.Status.Font);
		}
	}
}
