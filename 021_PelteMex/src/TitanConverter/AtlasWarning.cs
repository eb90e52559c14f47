/*
 * Collects repeated occurrences of one warning type into a single record for conversion reporting.
 * The constructor records the first occurrence and its board, and AddIncidence records each later
 * one, so an instance is meant to be created once per type and then reused. GetLevel ranks the
 * type from 1 to 10, and IsMissingAction flags a fixed subset of types. The two checks are
 * independent: a type can have any rank and still be a missing action.
 */
using System;
using System.Collections.Generic;

namespace PelteMex.TitanConverter
{
    public class AtlasWarning
    {
        /// <summary>
        /// The first occurrence counts, so WarningCount starts at 1 and the board list already
        /// holds that board; later occurrences must go through AddIncidence.
        /// </summary>
        public AtlasWarning(WarningTypeEnum warningType, String boardName)
        {
            WarningType = warningType;
            WarningCount = 1;
            BoardPathList = new List<String>();
            BoardPathList.Add(boardName);
        }

        public WarningTypeEnum WarningType { get; set; }
        /// <summary>
        /// Holds each distinct board path once, in the order first seen.
        /// </summary>
        public List<String> BoardPathList { get; set; }
        /// <summary>
        /// Counts every occurrence, including repeats on the same board, so while only the
        /// constructor and AddIncidence change it, it is never below BoardCount.
        /// </summary>
        public Int32 WarningCount { get; set; }

        public Int32 BoardCount
        {
            get { return BoardPathList.Count; }
        }

        /// <summary>
        /// Ranks the warning type from 1 to 10, with many types sharing a rank; for example
        /// BadConditional alone gets 10, and MissingAudio and Stopwatch both get 7.
        /// </summary>
        public Int32 GetLevel()
        {
            switch (WarningType)
            {
                case WarningTypeEnum.BadConditional:
                    return 10;

                case WarningTypeEnum.RemoterVariable:
                case WarningTypeEnum.RemoterMacro:
                case WarningTypeEnum.InvalidBoard:
                case WarningTypeEnum.Unknown:
                    return 9;

                case WarningTypeEnum.SetPictureData:
                case WarningTypeEnum.ScanSequence:
                case WarningTypeEnum.ScanWhereNext:
                case WarningTypeEnum.WriteText:
                case WarningTypeEnum.ReadWriteVariables:
                case WarningTypeEnum.PauseSpeech:
                case WarningTypeEnum.CancelSpeech:
                    return 8;

                case WarningTypeEnum.MissingAudio:
                case WarningTypeEnum.MissingVideo:
                case WarningTypeEnum.MovableSource:
                case WarningTypeEnum.PreviewSpokenEmbedded:
                case WarningTypeEnum.PreviewSound:
                case WarningTypeEnum.PreviewText:
                case WarningTypeEnum.Stopwatch:
                    return 7;

                case WarningTypeEnum.SystemVariable:
                case WarningTypeEnum.SetButtonXSaveChanges:
                case WarningTypeEnum.SetLabelLive:
                case WarningTypeEnum.SetPictureOverlay:
                case WarningTypeEnum.MovableSnapback:
                case WarningTypeEnum.SpeakFileRandomMissing:
                case WarningTypeEnum.QuickTextSave:
                case WarningTypeEnum.QuickPictureEverything:
                case WarningTypeEnum.NormalVolume:
                case WarningTypeEnum.LaunchApplication:
                    return 6;

                case WarningTypeEnum.DefaultVariable:
                case WarningTypeEnum.MessageDisplayLook:
                case WarningTypeEnum.MessageDisplayFunction:
                case WarningTypeEnum.PictureButtonText:
                case WarningTypeEnum.PictureButtonLook:
                case WarningTypeEnum.ScanPause:
                case WarningTypeEnum.ScanAction:
                case WarningTypeEnum.Infrared:
                case WarningTypeEnum.Shutdown:
                case WarningTypeEnum.Hibernate:
                case WarningTypeEnum.Restart:
                case WarningTypeEnum.SetBrightness:
                case WarningTypeEnum.LockBoard:
                case WarningTypeEnum.UseLoudSoftSettings:
                case WarningTypeEnum.UserVoice:
                case WarningTypeEnum.SpeakFile:
                case WarningTypeEnum.QuickRecord:
                case WarningTypeEnum.QuickPictureSave:
                case WarningTypeEnum.AccessMethod:
                case WarningTypeEnum.RestToggle:
                case WarningTypeEnum.ContentClippedOnDivide:
                    return 5;

                case WarningTypeEnum.FormatMarker:
                case WarningTypeEnum.ReadWithHighlightingBoth:
                case WarningTypeEnum.PreviewVolume:
                    return 4;

                case WarningTypeEnum.ButtonKey:
                case WarningTypeEnum.ShadowRoundedness:
                case WarningTypeEnum.ShadowThickness:
                case WarningTypeEnum.ShadowButton:
                case WarningTypeEnum.Prediction:
                case WarningTypeEnum.ScanOutOfSequence:
                case WarningTypeEnum.FontSubstituted:
                    return 3;

                case WarningTypeEnum.MessageFile:
                case WarningTypeEnum.QuickTextAlignment:
                case WarningTypeEnum.ScanUnselectable:
                    return 2;

                // ShadowColor and every type not listed above, including enum members added later,
                // fall through to the lowest rank, 1.
                case WarningTypeEnum.ShadowColor:
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Returns true for a fixed set of types, which overlaps ranks 5 to 8 in GetLevel; for
        /// example Stopwatch ranks 7 here and PreviewVolume ranks 4, yet both return true.
        /// </summary>
        public Boolean IsMissingAction()
        {
            switch (WarningType)
            {
                case WarningTypeEnum.Infrared:
                case WarningTypeEnum.Shutdown:
                case WarningTypeEnum.Hibernate:
                case WarningTypeEnum.Restart:
                case WarningTypeEnum.SetBrightness:
                case WarningTypeEnum.LockBoard:
                case WarningTypeEnum.UseLoudSoftSettings:
                case WarningTypeEnum.UserVoice:
                case WarningTypeEnum.SpeakFile:
                case WarningTypeEnum.QuickRecord:
                case WarningTypeEnum.AccessMethod:
                case WarningTypeEnum.RestToggle:
                case WarningTypeEnum.Stopwatch:
                case WarningTypeEnum.WriteText:
                case WarningTypeEnum.ReadWriteVariables:
                case WarningTypeEnum.PauseSpeech:
                case WarningTypeEnum.CancelSpeech:
                case WarningTypeEnum.PreviewVolume:
                case WarningTypeEnum.NormalVolume:
                case WarningTypeEnum.LaunchApplication:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Always increments the count but adds the path only if an equal string is not already
        /// listed, compared case-sensitively. For example, constructing with "a" and then calling
        /// AddIncidence("a") and AddIncidence("b") gives WarningCount 3 and BoardCount 2.
        /// </summary>
        public void AddIncidence(String boardPath)
        {
            WarningCount++;
            if (!BoardPathList.Contains(boardPath))
            {
                BoardPathList.Add(boardPath);
            }
        }
    }
}
