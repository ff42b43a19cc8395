/*
 * Dialogs for messages, yes/no and yes/no/cancel questions, text and password input, and file open
 * and save pickers.
 */
namespace OMN3Core.Interfaces
{
    using System.Threading.Tasks;
    using OMN2.Map;

    public interface IMessageBoxService
    {
        Task Show(string message, string title, int fontSize = 0);

        Task<bool> ShowCheckbox(string message, string title);

        Task<bool> ShowQuestion(string message, string title);

        /// <summary>
        /// bool? allows three results: true, false and null.
        /// </summary>
        Task<bool?> ShowQuestionCancel(string message, string title);

        Task<string> ShowInput(string text, string caption, string initialText);

        Task<string> ShowPassword(string text, string caption, string initialText);

        /// <summary>
        /// Unlike the other dialogs these two are synchronous and return the chosen file name
        /// through an out parameter alongside a bool.
        /// </summary>
        bool SaveFileDialog(out string aFileName, GPX aGpx);

        bool OpenFileDialog(out string aFileName);

    }
}
