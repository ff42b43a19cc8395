/*
 * Shows popups and hands back the user's answer as a task. Each method creates a
 * TaskCompletionSource, passes it to a popup to complete, and returns its Task for the caller to
 * await. Every popup except the plain alert is shown through MainThread.BeginInvokeOnMainThread,
 * so callers on any thread can use them. The plain alert gets no Show call here; it is only
 * constructed. The file dialogs open nothing and report that no file was chosen.
 */
using System.Threading.Tasks;
using OMN2.Map;
using OMN3.Alert;
using Xamarin.Essentials;
using RENVAVAN.Alert;

namespace OMN3.Services;

public class MessageBoxService : OMN3Core.Interfaces.IMessageBoxService
{
  public Task Show(string text, string caption, int fontSize = 0)
  {
    // The returned task finishes only when the popup sets this source; object is used because a
    // plain alert carries no answer.
    var taskCompletionSource = new TaskCompletionSource<object>();

    _ = new AlertPopup(caption, text, taskCompletionSource, fontSize);
    return taskCompletionSource.Task;
  }

  public Task<bool> ShowCheckbox(string text, string caption)
  {
    var taskCompletionSource = new TaskCompletionSource<bool>();

    CheckBoxPopup alertPage = new CheckBoxPopup(caption, text, taskCompletionSource);
    // The popup is built on the calling thread, but Show is queued for the UI thread, so this
    // method returns before the popup appears.
    MainThread.BeginInvokeOnMainThread(
      () =>
      {
        alertPage.Show(false);
      });
    return taskCompletionSource.Task;
  }

  public Task<bool> ShowQuestion(string message, string title)
  {
    var taskCompletionSource = new TaskCompletionSource<bool>();

    ConfirmationAlertPopup alertPage = new ConfirmationAlertPopup(title, message, taskCompletionSource);
    MainThread.BeginInvokeOnMainThread(
      () =>
      {
        alertPage.Show(false);
      });

    return taskCompletionSource.Task;
  }

  public Task<bool?> ShowQuestionCancel(string message, string title)
  {
    // bool? lets the popup report a third outcome, null, besides true and false.
    var taskCompletionSource = new TaskCompletionSource<bool?>();

    ConfirmCancelPopup alertPage = new ConfirmCancelPopup(title, message, taskCompletionSource);

    MainThread.BeginInvokeOnMainThread(
      () =>
      {
        alertPage.Show(false);
      });

    return taskCompletionSource.Task;
  }

  public Task<string> ShowInput(string text, string caption, string initialText)
  {
    var taskCompletionSource = new TaskCompletionSource<string>();

    InputAlertPopup alertPage = new InputAlertPopup(caption, text, initialText, taskCompletionSource);
    MainThread.BeginInvokeOnMainThread(
      () =>
      {
        alertPage.Show(false);
      });
    return taskCompletionSource.Task;
  }

  public bool SaveFileDialog(out string aFileName, GPX aGpx)
  {
    // This always reports no file, with an empty name, and ignores aGpx.
    aFileName = "";
    return false;
  }

  public bool OpenFileDialog(out string aFileName)
  {
    aFileName = "";
    return false;
  }

  public Task<string> ShowPassword(string text, string caption, string initialText)
  {
    var taskCompletionSource = new TaskCompletionSource<string>();

    // This works like ShowInput but uses the password popup; the task yields the entered text.
    InputPasswordPopup alertPage = new InputPasswordPopup(caption, text, initialText, taskCompletionSource);
    MainThread.BeginInvokeOnMainThread(
      () =>
      {
        alertPage.Show(false);
      });
    return taskCompletionSource.Task;
  }
}
