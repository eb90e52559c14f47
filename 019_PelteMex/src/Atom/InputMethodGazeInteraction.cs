/*
 * Gaze input method: it turns the shared screen model into regions for the registered gaze helper,
 * and leaves the ongoing gaze handling to that helper's Update. Each update rebuilds the regions
 * when the model is empty and then lets the helper run, and Reset clears both the helper and the
 * model. The eye-tracking select switch and device switch 1 go to the helper as press and release,
 * instead of down the handler chain. DoHighlight gives outside callers a light highlight without
 * events.
 */
using System;
using System.Collections.Generic;
using PelteMex.LWData;

namespace PelteMex.Atom
{
    public class InputMethodGazeInteraction : InputMethod
    {
        private const string SETTING_HIGHLIGHTCOLOR = "EyeGazeFeedbackColor";

        /*****************************/
        #region Protected Variables

        IGazeInteractionHelper _gazeInteractionHelper = null;
        bool _rebuilding = false;
        object _eyeModelLock = new object();
        #endregion Protected Variables
        /*****************************/

        public InputMethodGazeInteraction(IInputHandler inputHandler, Atom atom) : base(inputHandler, atom)
        {
            _type = InputMethodType.EyeTracking;

            // The highlight colour comes from the gaze feedback key, while the style keeps the
            // base key.
            Setting_HighlightColor = SETTING_HIGHLIGHTCOLOR;

            _gazeInteractionHelper = GazeInteractionHelperFactory.Create();
            // Initialize receives this method and the settings before the reload below.
            _gazeInteractionHelper.Initialize(this, LWDataManager.Settings);

            // Set before Factory first reads InstanceId, so ids use this name.
            METHODNAME = "InputMethodGazeInteraction";

            // The base constructor loaded the base colour key; this reload picks up the gaze
            // colour key.
            ReloadSettings();
        }

        #region Methods
        /*****************************/
        public override void Reset(ScreenModelFlags flags)
        {
            // The helper is reset first, then the base clears the model.
            _gazeInteractionHelper.Reset();

            base.Reset(flags);
        }

        public override void OnSysButtonDown(SysButton eBtn)
        {
            if (eBtn == SysButton.EyeTrackingSelect || eBtn == SysButton.DeviceSwitch1)
            {
                _gazeInteractionHelper?.SwitchPressed();
            }
            else
                base.OnSysButtonDown(eBtn);
        }

        public override void OnSysButtonUp(SysButton eBtn)
        {
            if (eBtn == SysButton.EyeTrackingSelect || eBtn == SysButton.DeviceSwitch1)
            {
                _gazeInteractionHelper?.SwitchReleased();
            }
            else
                base.OnSysButtonUp(eBtn);
        }

        protected override void OnUpdate()
        {
            // An empty model, for example after Reset, triggers a rebuild of the model and of
            // every region.
            if (_screenModel.Count == 0)
                RebuildEyeModel();

            _gazeInteractionHelper.Update();
        }

        protected override void HighlightItem(IScreenModelItem item, bool highlight, bool doHighlightEvent, bool isZoomed = false, bool suppressAudioCue = false)
        {
            if (item == null) return;
            // Changes only the colour and the highlighted flag: no style, highlight event or
            // repaint as in the base.
            item.HighlightColor = _highlightInfo.Color;
            item.Highlighted = highlight;
        }

        private void RebuildEyeModel()
        {
            // Returns if a rebuild is already flagged as running.
            if (_rebuilding)
                return;

            lock (_eyeModelLock)
            {
                _rebuilding = true;
            }

            if (_gazeInteractionHelper != null)
            {
                RebuildScreenModel(null, false, _modelFlags);
                _gazeInteractionHelper?.ClearAll();

                // shallow copy so we don't fail iterating
                List<IScreenModelItem> items = new List<IScreenModelItem>(_screenModel);
                foreach (var item in items)
                {
                    try
                    {
                        // An item that fails is logged and skipped, so the rest still get regions.
                        _gazeInteractionHelper.AddRegionForItem(item);
                    }
                    catch (Exception e)
                    {
                        Log(string.Format("RebuildEyeModel: error adding region for item '{0}: {1}", item.ExternalId, e));
                    }
                }
            }
            _rebuilding = false;
        }

        public void DoHighlight(IScreenModelItem item, bool highlighted)
        {
            // Public route to the light highlight above, with no highlight event.
            HighlightItem(item, highlighted, false);
        }

        /*****************************/
        #endregion Methods
    }
}
