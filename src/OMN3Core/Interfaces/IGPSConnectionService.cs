/*
 * GPS and tracklog control: start and stop GPS, start, pause, resume and stop a tracklog, plus
 * hooks for pause, resume, destroy and restart. State is read through get-only properties, with
 * TracklogPaused the one settable property.
 */
namespace OMN3Core.Interfaces
{
    using OMN2.Map;
    using OMN3Core.DataObject;
    using System.Threading.Tasks;

    public delegate void NotifyGPSStatusChanged();

    public delegate void NotifyLocationChanged();

    public delegate void NotifyTracklogStatusChanged();

    public delegate void NotifyTracklogUpdated();

    public interface IGPSConnectionService
    {
        /// <summary>
        /// The delegate passes no arguments, so handlers must read Location for the current value.
        /// </summary>
        event NotifyLocationChanged LocationChanged;

        /// <summary>
        /// Also argument-free; handlers read TracklogRecording and TracklogPaused to learn the
        /// state.
        /// </summary>
        event NotifyTracklogStatusChanged RecordingTracklogStatusChanged;

        GPSLocation Location { get; }

        Task StartGPSAsync();
        bool GPSOn { get; }
        bool TracklogPaused { get; set; }
        bool TracklogRecording { get; }

        GPX TracklogGpx { get; }

        Task StartTracklogAsync();

        Task PauseTracklogAsync();

        Task ResumeTracklogAsync();

        Task StopTracklogAsync();

        Task StopGPSAsync();

        void UpdateSettings();

        Task OnDestroyAsync();

        Task RestartIfNeededAsync();

        Task OnResumeAsync();

        Task OnPauseAsync();

        /// <summary>
        /// The tracklog is exposed at three levels, GPX, Track and trkseg, all read-only here.
        /// </summary>
        Track TracklogTrk { get; }
        trkseg TracklogTrkseg { get; }
        Task LoadTracklogGpxAsync();
    }
}
