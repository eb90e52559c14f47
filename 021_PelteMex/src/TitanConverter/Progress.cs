/*
 * Turns conversion stages into progress callbacks whose value never goes backwards. Callers report
 * fixed stage fractions through Report. For each board they call BeginBoard, then any of
 * ReportBoard, ReportBoardMessage or AdvanceBoardGroup, which map a 0–1 completion into that
 * board's start–end slice, then EndBoard. The board fields are shared state between these calls:
 * BeginBoard fills them and EndBoard clears them. Board reports are dropped while no board is
 * active, or when the cancellation callback returns true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.TitanConverter
{
    public class Progress
    {
        //    Preparing:               5%
        //    Unpacking:              10%
        //    Analyzing:              20%
        //    Popup Detection:        30%
        //    Board Preparation:      40%
        //    Import Start:           45%
        //    Import End:             97%
        //    Cleanup:                99%
        public const float PreparingProgressValue = 0.05f;
        public const float UnpackingProgressValue = 0.1f;
        public const float AnalyzingProgressValue = 0.2f;
        public const float PopupDetectionProgressValue = 0.3f;
        public const float BoardPreparationProgressValue = 0.4f;
        public const float BoardImportProgressStart = 0.45f;
        public const float BoardImportProgressEnd = 0.97f;
        public const float CleanupProgressValue = 0.99f;

        /// <summary>
        /// Highest value sent so far; Report raises lower values to it, so the handler sees a
        /// non-decreasing sequence.
        /// </summary>
        private float _lastProgress;
        private readonly Rubicon.Rubicon.ConvertActivityProgressHandler _onProgress;
        private readonly Func<bool>? _isCancelled;

        private Dictionary<string, string>? _currentBoardProgressParams;
        private string? _currentBoardMessageKey;
        private float _currentBoardProgressStart;
        private float _currentBoardProgressEnd;
        private int _currentBoardButtonTotal;
        private int _currentBoardButtonProcessed;
        private float _currentBoardLastReportedButtonRatio;

        public Progress(Rubicon.Rubicon.ConvertActivityProgressHandler onProgress, Func<bool>? isCancelled = null)
        {
            _lastProgress = 0.0f;
            _onProgress = onProgress;
            _isCancelled = isCancelled;
            // Starts with no active board (params null), so board reports are ignored until
            // BeginBoard is called.
            EndBoard();
        }

        public void Report(float progress, string messageKey)
        {
            Report(progress, messageKey, new Dictionary<string, string>());
        }

        public void Report(float progress, string messageKey, Dictionary<string, string> messageParams, string? statusMessageKey = null)
        {
            // Clamps to 0–1, then lifts to the last value. For example, with last 0.4, a report of
            // 0.3 sends 0.4 and a report of 1.5 sends 1.0.
            var clampedProgress = Math.Max(_lastProgress, Math.Min(1.0f, Math.Max(0.0f, progress)));
            _lastProgress = clampedProgress;
            // A null params dictionary is replaced by an empty one, so the handler never receives
            // null.
            _onProgress.Invoke(new Rubicon.Rubicon.ConvertActivityProgress(
                clampedProgress,
                messageKey,
                messageParams ?? new Dictionary<string, string>(),
                statusMessageKey
            ));
        }

        /// <summary>
        /// Builds the placeholder values for board messages. For example, index 2, count 5 and path
        /// "boards/Home.brd" give "2", "5" and "Home".
        /// </summary>
        public static Dictionary<string, string> CreateBoardParams(int index, int count, string boardPath)
        {
            return new Dictionary<string, string>
            {
                ["index"] = index.ToString(),
                ["count"] = count.ToString(),
                ["fileName"] = Path.GetFileNameWithoutExtension(boardPath)
            };
        }

        public void BeginBoard(
            int buttonCount,
            Dictionary<string, string> boardProgressParams,
            float start,
            float end,
            string boardMessageKey = "importingBoard")
        {
            // Copies the caller's dictionary, so later changes the caller makes to it don't alter
            // this board's messages.
            _currentBoardProgressParams = new Dictionary<string, string>(boardProgressParams);
            _currentBoardMessageKey = boardMessageKey;
            _currentBoardProgressStart = start;
            _currentBoardProgressEnd = end;
            // Keeps the total at least 1, so the ratio division in AdvanceBoardGroup never divides
            // by zero; a board with 0 buttons counts as one step.
            _currentBoardButtonTotal = Math.Max(1, buttonCount);
            _currentBoardButtonProcessed = 0;
            _currentBoardLastReportedButtonRatio = 0.0f;
        }

        public void ReportBoard(string statusMessageKey, float completion)
        {
            // No active board, so nothing is reported.
            if (_currentBoardProgressParams == null) return;
            // Checked before reporting, so nothing is sent once the cancellation callback returns
            // true.
            if (_isCancelled != null && _isCancelled.Invoke()) return;
            Report(
                InterpolateProgress(_currentBoardProgressStart, _currentBoardProgressEnd, completion),
                _currentBoardMessageKey!,
                _currentBoardProgressParams,
                statusMessageKey
            );
        }

        public void ReportBoardMessage(string messageKey, Dictionary<string, string>? messageParams, float completion)
        {
            if (_currentBoardProgressParams == null) return;
            if (_isCancelled != null && _isCancelled.Invoke()) return;
            // The board params are the base, and same-named keys from messageParams override them;
            // no status key is passed on.
            var effectiveParams = new Dictionary<string, string>(_currentBoardProgressParams);
            if (messageParams != null)
            {
                foreach (var kvp in messageParams)
                {
                    effectiveParams[kvp.Key] = kvp.Value;
                }
            }
            Report(
                InterpolateProgress(_currentBoardProgressStart, _currentBoardProgressEnd, completion),
                messageKey,
                effectiveParams
            );
        }

        public void AdvanceBoardGroup()
        {
            if (_currentBoardProgressParams == null || _currentBoardButtonTotal <= 0) return;
            if (_isCancelled != null && _isCancelled.Invoke()) return;

            // Capped at the total, so extra calls keep the ratio at 1.
            _currentBoardButtonProcessed = Math.Min(_currentBoardButtonProcessed + 1, _currentBoardButtonTotal);
            var buttonRatio = (float)_currentBoardButtonProcessed / _currentBoardButtonTotal;
            // Throttles reports to steps of at least 0.02, always letting the final ratio of 1
            // through. With 200 buttons each call adds 0.005, so roughly one call in four reports.
            if (buttonRatio < 1.0f && buttonRatio - _currentBoardLastReportedButtonRatio < 0.02f)
            {
                return;
            }
            _currentBoardLastReportedButtonRatio = buttonRatio;

            // Completion runs from 0.45 to 0.85 of the board's slice. For a slice of 0.45–0.97, a
            // ratio of 0.5 gives completion 0.65 and an overall value of 0.45 + 0.52 × 0.65 ≈
            // 0.788.
            var completion = BoardImportProgressStart + (buttonRatio * BoardPreparationProgressValue);
            ReportBoard("exportingButtonsAndGroups", completion);
        }

        public void EndBoard()
        {
            // Null params mark "no active board" for every board-report method.
            _currentBoardProgressParams = null;
            _currentBoardProgressStart = 0.0f;
            _currentBoardProgressEnd = 0.0f;
            _currentBoardButtonTotal = 0;
            _currentBoardButtonProcessed = 0;
            _currentBoardLastReportedButtonRatio = 0.0f;
        }

        public static float InterpolateProgress(float start, float end, float completion)
        {
            // Clamping completion keeps the result between start and end. For example, start 0.2,
            // end 0.6 and completion 0.5 give 0.4, and completion 2 gives 0.6.
            var normalizedCompletion = Math.Max(0.0f, Math.Min(1.0f, completion));
            return start + ((end - start) * normalizedCompletion);
        }
    }
}
