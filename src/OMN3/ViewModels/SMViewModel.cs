using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using OMN2.Models;
using OMN3.Util;
using OMN3.Utils;
using OMN3Core.Utils;
using omn3Functions.Shared.Suppot.Utils;
using Xamarin.Forms;

namespace OMN3.ViewModels
{
    /// <summary>
    /// The style manager pages' view model: the waypoint style and line style being edited, their
    /// values, and new, delete and save. Styles are kept by MelvatraStyleManager and saved to the
    /// cloud database.
    /// </summary>
    public class SMViewModel : BaseViewModel
    {
        private LineStyle _currentLineStyle;
        private WpStyle _currentWpStyle;

        /// <summary>
        /// The constructor is private because the starting styles are set asynchronously; use
        /// CreateAsync.
        /// </summary>
        private SMViewModel()
        {
            NewLineCommand = new Command(async () => await NewLineStyleAsync());
            DeleteLineCommand = new Command(async () => await DeleteLineStyleAsync());
            NewWpCommand = new Command(async () => await NewWpStyleAsync());
            DeleteWpCommand = new Command(async () => await DeleteWpStyleAsync());
        }

        /// <summary>
        /// Starts on the default route line style and the default waypoint style of the settings.
        /// </summary>
        public static async Task<SMViewModel> CreateAsync()
        {
            var vm = new SMViewModel();
            // A missing default name is looked up as "".
            await vm.SetCurrentLineStyle(MelvatraStyleManager.GetLineStyle(StaticSettings.DefaultRtLineStyle ?? ""));
            await vm.SetCurrentWpStyle(MelvatraStyleManager.GetWpStyle(StaticSettings.DefaultWpIconStyle ?? ""));
            return vm;
        }

        /// <summary>
        /// After the styles were loaded again, the current styles are looked up again by name.
        /// </summary>
        public void Reset()
        {
            // The styles were reloaded as new objects, so the current ones are found again by
            // name. The default name is used when no style was current.
            _currentLineStyle = MelvatraStyleManager.GetLineStyle(_currentLineStyle?.Name ?? StaticSettings.DefaultRtLineStyle ?? "");
            _currentWpStyle = MelvatraStyleManager.GetWpStyle(_currentWpStyle?.Name ?? StaticSettings.DefaultWpIconStyle ?? "");
            // An empty property name raises a change for every property, so all bound values
            // refresh.
            RaisePropertyChanged(string.Empty);
        }

        public ObservableCollection<LineStyle> LineStylesObs => MelvatraStyleManager.LineStylesObs;
        public ObservableCollection<WpStyle> WpStylesObs => MelvatraStyleManager.WpStylesObs;

        public LineStyle CurrentLineStyle => _currentLineStyle;
        public WpStyle CurrentWpStyle => _currentWpStyle;

        public async Task SetCurrentLineStyle(LineStyle aLineStyle)
        {
            // Task.Yield hands control back to the caller before the style is switched.
            await Task.Yield();
            _currentLineStyle = aLineStyle;
            RaisePropertyChanged(nameof(CurrentLineStyle));
            RaiseLineStyleValues();
        }

        public async Task SetCurrentWpStyle(WpStyle aWpStyle)
        {
            await Task.Yield();
            _currentWpStyle = aWpStyle;
            RaisePropertyChanged(nameof(CurrentWpStyle));
            RaiseWpStyleValues();
        }

        /// <summary>
        /// Runs when another line style is picked: its values are shown.
        /// </summary>
        public async Task SelectChangedLineCommand()
        {
            await Task.Yield();
            RaiseLineStyleValues();
        }

        #region Line style values

        public Color LineColor
        {
            // With no current style, the colour is Transparent.
            get => _currentLineStyle?.LineColor() ?? Color.Transparent;
            set
            {
                if (_currentLineStyle == null)
                    return;
                // The colour parts run from 0 to 1 and are scaled to bytes; the cast truncates, so
                // 0.5 becomes 127. No equality test is made here, so setting the same colour still
                // marks the style dirty.
                _currentLineStyle.LineAlpha = (byte)(value.A * 255);
                _currentLineStyle.LineRed = (byte)(value.R * 255);
                _currentLineStyle.LineGreen = (byte)(value.G * 255);
                _currentLineStyle.LineBlue = (byte)(value.B * 255);
                LineChanged();
            }
        }

        public int LineWidth
        {
            get => _currentLineStyle?.LineWidth ?? 0;
            set
            {
                // An unchanged value returns early, so a binding that writes back the same width
                // does not mark the style dirty.
                if (_currentLineStyle == null || _currentLineStyle.LineWidth == value)
                    return;
                _currentLineStyle.LineWidth = value;
                LineChanged();
            }
        }

        public bool MarkersTick
        {
            get => _currentLineStyle?.MarkersTick ?? false;
            set
            {
                if (_currentLineStyle == null || _currentLineStyle.MarkersTick == value)
                    return;
                _currentLineStyle.MarkersTick = value;
                LineChanged();
            }
        }

        public bool MarkersArrow
        {
            get => _currentLineStyle?.MarkersArrow ?? false;
            set
            {
                if (_currentLineStyle == null || _currentLineStyle.MarkersArrow == value)
                    return;
                _currentLineStyle.MarkersArrow = value;
                LineChanged();
            }
        }

        /// <summary>
        /// CallerMemberName makes this raise the calling setter's own name, for example LineWidth.
        /// </summary>
        private void LineChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // The edit marks the style dirty and repaints the map at once, before anything is
            // saved.
            _currentLineStyle.Dirty = true;
            RaisePropertyChanged(propertyName);
            StaticDataNew.ForceRepaint = true;
        }

        private void RaiseLineStyleValues()
        {
            RaisePropertyChanged(nameof(LineColor));
            RaisePropertyChanged(nameof(LineWidth));
            RaisePropertyChanged(nameof(MarkersTick));
            RaisePropertyChanged(nameof(MarkersArrow));
        }

        #endregion

        #region Waypoint style values

        /// <summary>
        /// These are the fixed choices offered by the pickers.
        /// </summary>
        public List<string> Font { get; } = new List<string> { "Arial", "Courier New", "Georgia", "Helvetica", "Times New Roman", "Verdana" };

        public List<int> FontSize { get; } = new List<int> { 8, 10, 12, 14, 16, 18, 20, 24, 28, 32 };

        public bool ShowIcon
        {
            get => _currentWpStyle?.ShowIcon ?? false;
            set { if (_currentWpStyle != null && _currentWpStyle.ShowIcon != value) { _currentWpStyle.ShowIcon = value; WpChanged(); } }
        }

        public bool ShowName
        {
            get => _currentWpStyle?.ShowName ?? false;
            set { if (_currentWpStyle != null && _currentWpStyle.ShowName != value) { _currentWpStyle.ShowName = value; WpChanged(); } }
        }

        public bool ShowComment
        {
            get => _currentWpStyle?.ShowComment ?? false;
            set { if (_currentWpStyle != null && _currentWpStyle.ShowComment != value) { _currentWpStyle.ShowComment = value; WpChanged(); } }
        }

        public bool ShowDescription
        {
            get => _currentWpStyle?.ShowDescription ?? false;
            set { if (_currentWpStyle != null && _currentWpStyle.ShowDescription != value) { _currentWpStyle.ShowDescription = value; WpChanged(); } }
        }

        public string FontSelected
        {
            get => _currentWpStyle?.Font;
            // A null value is ignored, so a picker that clears its selection does not wipe the
            // style's font.
            set { if (_currentWpStyle != null && value != null && _currentWpStyle.Font != value) { _currentWpStyle.Font = value; WpChanged(); } }
        }

        public int FontSizeSelected
        {
            get => _currentWpStyle?.FontSize ?? 0;
            // A size of zero or less is ignored; the getter gives 0 when there is no style.
            set { if (_currentWpStyle != null && value > 0 && _currentWpStyle.FontSize != value) { _currentWpStyle.FontSize = value; WpChanged(); } }
        }

        public Color TextColor
        {
            // The int cast makes the call resolve to the overload that takes 0 to 255 parts, which
            // is the range the stored bytes are in.
            get => _currentWpStyle == null ? Color.Transparent : Color.FromRgba((int)_currentWpStyle.TextRed, _currentWpStyle.TextGreen, _currentWpStyle.TextBlue, _currentWpStyle.TextAlpha);
            set
            {
                if (_currentWpStyle == null)
                    return;
                _currentWpStyle.TextAlpha = (byte)(value.A * 255);
                _currentWpStyle.TextRed = (byte)(value.R * 255);
                _currentWpStyle.TextGreen = (byte)(value.G * 255);
                _currentWpStyle.TextBlue = (byte)(value.B * 255);
                WpChanged();
            }
        }

        public bool UseBackground
        {
            get => _currentWpStyle?.BackgroundUse ?? false;
            set { if (_currentWpStyle != null && _currentWpStyle.BackgroundUse != value) { _currentWpStyle.BackgroundUse = value; WpChanged(); } }
        }

        public Color BackgroundColor
        {
            get => _currentWpStyle == null ? Color.Transparent : Color.FromRgba((int)_currentWpStyle.BackgroundRed, _currentWpStyle.BackgroundGreen, _currentWpStyle.BackgroundBlue, _currentWpStyle.BackgroundAlpha);
            set
            {
                if (_currentWpStyle == null)
                    return;
                _currentWpStyle.BackgroundAlpha = (byte)(value.A * 255);
                _currentWpStyle.BackgroundRed = (byte)(value.R * 255);
                _currentWpStyle.BackgroundGreen = (byte)(value.G * 255);
                _currentWpStyle.BackgroundBlue = (byte)(value.B * 255);
                WpChanged();
            }
        }

        /// <summary>
        /// The style's size on the page's 0 to 100 slider.
        /// </summary>
        public double WpSize
        {
            // The stored size is scaled up for the slider, so 0.35 shows as 35.
            get => (_currentWpStyle?.Size ?? 0) * 100;
            set
            {
                var size = value / 100;
                // The values are compared with a tolerance, because dividing by 100 and
                // multiplying back need not give exactly the same double.
                if (_currentWpStyle == null || Math.Abs(_currentWpStyle.Size - size) < 1e-9)
                    return;
                _currentWpStyle.Size = size;
                WpChanged();
            }
        }

        private void WpChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            _currentWpStyle.Dirty = true;
            RaisePropertyChanged(propertyName);
            StaticDataNew.ForceRepaint = true;
        }

        private void RaiseWpStyleValues()
        {
            RaisePropertyChanged(nameof(ShowIcon));
            RaisePropertyChanged(nameof(ShowName));
            RaisePropertyChanged(nameof(ShowComment));
            RaisePropertyChanged(nameof(ShowDescription));
            RaisePropertyChanged(nameof(FontSelected));
            RaisePropertyChanged(nameof(FontSizeSelected));
            RaisePropertyChanged(nameof(TextColor));
            RaisePropertyChanged(nameof(UseBackground));
            RaisePropertyChanged(nameof(BackgroundColor));
            RaisePropertyChanged(nameof(WpSize));
        }

        #endregion

        #region Save, new and delete

        public ICommand NewLineCommand { get; }
        public ICommand DeleteLineCommand { get; }
        public ICommand NewWpCommand { get; }
        public ICommand DeleteWpCommand { get; }

        public async Task SaveLineStyleAsync()
        {
            try
            {
                // Without a current style nothing is saved, but the map is still repainted.
                if (_currentLineStyle != null)
                    await MelvatraStyleXMLHelper.SaveLineStyleToDatabaseAsync(_currentLineStyle);
                StaticDataNew.ForceRepaint = true;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        public async Task SaveWpStyleAsync()
        {
            try
            {
                if (_currentWpStyle != null)
                    await MelvatraStyleXMLHelper.SaveWpStyleToDatabaseAsync(_currentWpStyle);
                StaticDataNew.ForceRepaint = true;
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        private async Task NewLineStyleAsync()
        {
            try
            {
                var name = await MessageBoxShared.ShowInputAsync("Please enter a name for the new line style.", "New Line Style", "");
                if (string.IsNullOrWhiteSpace(name))
                    return;
                // A null result means the name is already taken, as the message says.
                var style = MelvatraStyleManager.NewLineStyle(name.Trim());
                if (style == null)
                {
                    await MessageBoxShared.ShowAsync("A line style called " + name.Trim() + " already exists.", "New Line Style");
                    return;
                }
                // The new style becomes current and is saved at once, so it is in the database
                // before any edit.
                await SetCurrentLineStyle(style);
                await SaveLineStyleAsync();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        private async Task DeleteLineStyleAsync()
        {
            try
            {
                // The last remaining line style is never deleted; at least two must exist.
                if (_currentLineStyle == null || LineStylesObs.Count < 2)
                    return;
                if (!await MessageBoxShared.ShowQuestionAsync("Delete the line style " + _currentLineStyle.Name + "?", "Delete Line Style"))
                    return;
                // The style returned by DeleteLineStyle becomes the current one.
                await SetCurrentLineStyle(await MelvatraStyleManager.DeleteLineStyle(_currentLineStyle));
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        private async Task NewWpStyleAsync()
        {
            try
            {
                var name = await MessageBoxShared.ShowInputAsync("Please enter a name for the new waypoint style.", "New Waypoint Style", "");
                if (string.IsNullOrWhiteSpace(name))
                    return;
                // A null result means the name is already taken.
                var style = MelvatraStyleManager.NewWpStyle(name.Trim());
                if (style == null)
                {
                    await MessageBoxShared.ShowAsync("A waypoint style called " + name.Trim() + " already exists.", "New Waypoint Style");
                    return;
                }
                // The new style becomes current and is saved at once.
                await SetCurrentWpStyle(style);
                await SaveWpStyleAsync();
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        private async Task DeleteWpStyleAsync()
        {
            try
            {
                // The last remaining waypoint style is never deleted; at least two must exist.
                if (_currentWpStyle == null || WpStylesObs.Count < 2)
                    return;
                if (!await MessageBoxShared.ShowQuestionAsync("Delete the waypoint style " + _currentWpStyle.Name + "?", "Delete Waypoint Style"))
                    return;
                // The style returned by DeletewWpStyle becomes the current one.
                await SetCurrentWpStyle(await MelvatraStyleManager.DeletewWpStyle(_currentWpStyle));
            }
            catch (Exception ex)
            {
                throw ex.LogException();
            }
        }

        #endregion
    }
}
