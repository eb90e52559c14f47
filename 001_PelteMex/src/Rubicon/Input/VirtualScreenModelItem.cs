/*
 * Represents a screen-model entry with a bounding rectangle, flags and ids but no target atom, and
 * it reports itself as injected. Setting Highlighted or PendingSelectionPercentage raises the
 * matching event, and DoExternalSelection raises Selection, each only when handlers are attached.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Rubicon;
using System.Drawing;

namespace PelteMex.Rubicon.Input
{
	[RubiconObjectProxyable]
	public class VirtualScreenModelItem : IScreenModelItem
	{
		/// <summary>
		/// Uses identifier 0, an empty external id and no audio cue.
		/// </summary>
		public VirtualScreenModelItem(Rectangle rect, ScreenModelItemFlags flags)
			: this(rect, 0, "", null, flags) { }

		public VirtualScreenModelItem(Rectangle rect, int internalIdentifier, string externalId,
			string audioCue, ScreenModelItemFlags flags)
		{
			TargetAtom = null;
			BoundingBox = rect;
			Identifier = internalIdentifier;
			ExternalId = externalId;
			AudioCue = audioCue;
			Flags = flags;
		}

		public ScreenModelItemFlags Flags { get; set; }

		public Atom.Atom TargetAtom { get; set; }

		public Rectangle BoundingBox { get; set; }

		public int Identifier { get; set; }

		public string AudioCue { get; set; }

		public bool Highlighted
		{
			get
			{
				return _Highlighted;
			}
			set
			{
				_Highlighted = value;
				// Passes the current color, style and zoom, so set those before Highlighted; the
				// event fires on every set, even when the value is unchanged.
				Highlight?.Invoke(value, HighlightColor, HighlightStyle, Zoomed);
			}
		}
		public Color HighlightColor { get; set; }

		public HighlightStyle HighlightStyle { get; set; }
		public bool Zoomed { get; set; }

		public int PendingSelectionPercentage
		{
			get
			{
				return _PendingSelectionPercentage;
			}

			set
			{
				_PendingSelectionPercentage = value;
				// Clamps the value to 0–100 before raising the event, so 130 is stored and
				// reported as 100 and -5 as 0.
				if (_PendingSelectionPercentage < 0)
				{ _PendingSelectionPercentage = 0; }
				if (_PendingSelectionPercentage > 100)
				{ _PendingSelectionPercentage = 100; }
				DoPendingSelection(_PendingSelectionPercentage);
			}
		}

		public string ExternalId { get; private set; }

		#region Events

		public event HighlightEventHandler Highlight;
		public event System.Action Selection;
		public event PendingSelectionEventHandler PendingSelection;
		#endregion
		public bool IsInjected { get => true; }

		bool _Highlighted;
		int _PendingSelectionPercentage;

		public void DoExternalSelection()
		{
			if (Selection != null)
			{
				Selection();
			}
		}

		public void DoPendingSelection(int percentComplete)
		{
			if (PendingSelection != null)
			{
				// The feedback style is fetched on each call, and only when a handler is attached.
				var feedbackStyle = EyeTrackingSettings.Factory().GetFeedbackStyle();
				PendingSelection(percentComplete, feedbackStyle);
			}
		}
	}
}
