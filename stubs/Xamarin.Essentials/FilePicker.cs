// Stand-in for Xamarin.Essentials FilePicker: Android's document picker is the host's screen, so
// the host shows the request (PickRequested) and answers with the files chosen, or null when the
// user backs out. With no host to show it, the pick ends as a cancel.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FilePicker
    {
        /// <summary>The host shows the picker; answer with SetResult(files), or null to cancel.</summary>
        public static event Action<PickOptions, TaskCompletionSource<IEnumerable<FileResult>>> PickRequested;

        public static Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null)
        {
            var answer = new TaskCompletionSource<IEnumerable<FileResult>>();
            var host = PickRequested;
            if (host == null)
                answer.SetResult(null);
            else
                host(options, answer);
            return answer.Task;
        }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }

        public FilePickerFileType FileTypes { get; set; }
    }

    public class FilePickerFileType
    {
        /// <summary>The image types Android's picker offers.</summary>
        public static readonly FilePickerFileType Images = new FilePickerFileType("image/png", "image/jpeg");

        FilePickerFileType(params string[] value) => Value = value;

        public IEnumerable<string> Value { get; }
    }

    public class FileResult
    {
        public FileResult(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }
}
