/*
 * Edits a project's name, frame rate and aspect ratio. The constructor loads the current values
 * and the total frame count across all clips from the data layer. CommitChanges writes name, rate
 * and aspect back together, so nothing is saved before it is called. The frame rate is held as a
 * percentage from 0 to 100, mapped linearly onto 1 to 30 fps, and the fps and duration texts
 * derive from it.
 */
using System;
using System.Linq;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.Util;
using ReactiveUI;

namespace AnimateItMobile.Core.ViewModel
{
    public class ProjectSettingsViewModel : ReactiveObject
    {
        private const float MinFrameRate = 1f;
        private const float MaxFrameRate = 30f;

        private readonly DataAccessLayer _dataLayer;
        private readonly Guid _projectId;
        private readonly int _frameCount;

        private ProjectAspectRatio _projectAspect = ProjectAspectRatio.Wide;

        private string _projectName = "";
        private int _fpsPercent = 1;

        public ProjectSettingsViewModel(DataAccessLayer dataLayer, Guid projectId)
        {
            _dataLayer = dataLayer;
            _projectId = projectId;

            // Sums frame counts over every clip; this is used only for the duration text.
            _frameCount = _dataLayer
                .GetClipIds(_projectId)
                .Select(x => _dataLayer.GetClipFrameCount(_projectId, x))
                .Sum();

            this.ProjectName = dataLayer.GetProjectDetails(projectId).Name;
            this.FpsPercent = FrameRateToPercent(dataLayer.GetProjectBaseFrameRate(projectId));
            this.ProjectAspect = AspectDataToView(dataLayer.GetProjectAspectRatio(projectId));
        }

        public void CommitChanges()
        {
            // Commit changes to the DAL
            _dataLayer.SetProjectName(_projectId, this.ProjectName);
            _dataLayer.SetProjectBaseFrameRate(_projectId, PercentToFrameRate(this.FpsPercent));
            _dataLayer.SetProjectAspectRatio(_projectId, AspectViewToData(this.ProjectAspect));
        }

        public ProjectAspectRatio ProjectAspect
        {
            get { return _projectAspect; }
            set { this.RaiseAndSetIfChanged(ref _projectAspect, value); }
        }

        public string ProjectName
        {
            get { return _projectName; }
            private set { this.RaiseAndSetIfChanged(ref _projectName, value); }
        }

        public string FpsText { get { return string.Format("{0:###.##} fps", PercentToFrameRate(_fpsPercent)); } }
        public string DurationText { get { return string.Format("Project length:\n {0} frames\n {1:g}", _frameCount, ProjectDurationDisplay()); } }

        public int FpsPercent
        {
            get { return _fpsPercent; }
            private set
            {
                // The stored percent snaps to the percent of a whole frame rate; e.g. 50 maps to
                // 15.5, rounds to 16 fps, and maps back to 51. FpsText and DurationText depend on
                // it, which is why they are notified too.
                this.RaiseAndSetIfChanged(ref _fpsPercent, RoundFpsPercent(value));
                this.RaisePropertyChanged("FpsText");
                this.RaisePropertyChanged("DurationText");
            }
        }

        private static int RoundFpsPercent(int percent)
        {
            var rate = PercentToFrameRate(percent);
            return FrameRateToPercent(rate);
        }

        private static float PercentToFrameRate(int percent)
        {
            // Math.Round rounds halves to even, and percents 0 to 100 give whole rates from 1 to
            // 30 fps.
            return (float) Math.Round((percent/100f*(MaxFrameRate - MinFrameRate)) + MinFrameRate);
        }

        private static int FrameRateToPercent(float rate)
        {
            // The result is clamped to 0..100 and truncated toward zero, so 16 fps gives 51.7,
            // stored as 51.
            return (int) Math.Min(Math.Max((((rate - MinFrameRate)/(MaxFrameRate - MinFrameRate))*100f), 0), 100f);
        }

        private TimeSpan ProjectDurationDisplay()
        {
            // Seconds are rounded to tenths; e.g. 100 frames at 16 fps is 6.25 s, 62.5 rounds to
            // even 62, and the result is 6.2 s.
            return TimeSpan.FromSeconds(Math.Round(_frameCount/(double) (PercentToFrameRate(FpsPercent))*10d)/10d);
        }

        public static ProjectAspectRatio AspectDataToView(SizeInt aspect)
        {
            // Only an exact 4:3 quotient, such as 640 by 480, counts as Standard; every other
            // ratio maps to Wide.
            return (aspect.Width/(double) aspect.Height == (4.0/3.0)) ? ProjectAspectRatio.Standard : ProjectAspectRatio.Wide;
        }

        public static SizeInt AspectViewToData(ProjectAspectRatio aspect)
        {
            switch(aspect)
            {
                case ProjectAspectRatio.Standard:
                    return DataHelpers.AspectStandard;
                case ProjectAspectRatio.Wide:
                    return DataHelpers.AspectWide;
                default:
                    // Reached for enum values other than the two named ones.
                    throw new ApplicationException("Unknown aspect ratio value " + aspect);
            }
        }
    }
}
