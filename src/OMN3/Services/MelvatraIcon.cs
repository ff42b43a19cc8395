/*
 * Represents one icon whose identity is a composite name of folder, favourite flag and display
 * name joined by "##", with its image resolved lazily from pending bytes, an embedded resource or
 * a database record keyed by Id. Init splits a composite name into those parts, and setting
 * FolderName or DisplayName rebuilds the composite from the current fields. Changing the favourite
 * flag deletes the record under the current Id and saves a new one, which replaces Id.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using OMN3.Util;
using OMN3.Utils;
using OMN3.ViewModels;
using OMN3Core.DataObject;
using OMN3Core.Utils;
using SkiaSharp;
using Xamarin.Forms;
using omn3Functions.Shared.Suppot.Utils;
using LoggingHelper = omn3Functions.Shared.Suppot.Utils.LoggingHelper;

namespace OMN3.Services
{
    public class MelvatraIcon : BaseViewModel
    {
        /// <summary>
        /// Holds encoded image data; GetIcon consumes and clears it once decoded, while LoadBytes
        /// and SaveIconToBytesAsync refill it.
        /// </summary>
        private byte[] _bytes;
        private string _displayName;
        private bool _favourite;
        private string _folderName;
        private SKImage _icon;
        private IconDb _iconDb;
        private string _IconName;
        private string _resourceName;
        private ImageSource iconSource;

        public MelvatraIcon()
        {
        }

        /// <summary>
        /// Id is assigned after SetIconName completes, so it overrides any Id set by a
        /// favourite-triggered save during that call.
        /// </summary>
        public async Task Init(String aID, String aName)
        {
            await SetIconName(aName);

            Id = aID;
        }

        public async Task Init(String aIconName)
        {
            await SetIconName(aIconName);
        }

        public async Task Init(String aIconName, SKImage aIcon, string resourceName="")
        {
            await SetIconName(aIconName);

            SetIcon(aIcon);
            _resourceName = resourceName;
        }

        public string Id { get; set; }

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                // Null or empty values are ignored, keeping the previous display name and
                // composite name.
                if (string.IsNullOrEmpty(value))
                    return;

                _displayName = value;

                SetIconName();
            }
        }

        public string FolderName
        {
            get { return _folderName; }
            set
            {
                _folderName = value;

                SetIconName();
            }
        }

        public bool IsSelected { get; set; }

        public string IconName
        {
            get { return _IconName; }
        }

        /// <summary>
        /// The split parts are used as folder (index 0), favourite text (index 1) and display name
        /// (index 2); an empty flag means false, otherwise Boolean.Parse accepts only "True" or
        /// "False" in any case and throws on anything else.
        /// </summary>
        public async Task SetIconName(string value)
        {
            _IconName = value;

            if (_IconName != null)
            {
                var name = SplitIconName.SplitName(_IconName);

                // Each setter calls SetIconName(), overwriting _IconName with a composite rebuilt
                // from the fields set so far.
                FolderName = name[0];

                DisplayName = name[2];

                if (string.IsNullOrEmpty(name[1]))
                {
                    await SetFavourite(false);
                }
                else
                {
                    await SetFavourite(Boolean.Parse(name[1]));
                }
            }
        }
        public bool Favourite
        {
            get { return _favourite; }
        }

        public async Task SetFavourite(bool value)
        {
            // Unchanged values return early, so no storage round trip happens.
            if (_favourite == value)
                return;

            _favourite = value;
            NotifyPropertyChanged("Favourite");

            SetIconName();
            // Loading the image first gives SaveToDatabaseAsync something to encode; the old
            // record is removed before the new one is saved.
            await GetIcon();
            await DeleteFromDatabaseAsync();
            await SaveToDatabaseAsync();
        }

        public string Expanded
        {
            get { return "arrowexpanded"; }
        }

        /// <summary>
        /// Sources are tried in order: pending _bytes, then the embedded resource, then the
        /// database record for Id; the result is cached in _icon, and null is returned if none
        /// yields an image.
        /// </summary>
        public async Task<SKImage> GetIcon()
        {

            if (_icon == null)
                if (_bytes != null)
                {

                    _icon = LoadIconFromBytes(_bytes);
                    _bytes = null;
                }
                else if (!string.IsNullOrEmpty(_resourceName))
                {
                    _icon = SKImage.FromBitmap(SKBitmap.Decode(ResourceLoader.GetEmbeddedResourceStream(Assembly.GetAssembly(typeof(ResourceLoader)),_resourceName)));
                }
                else
                {
                    _iconDb = new IconDb();

                    await _iconDb.LoadFromDbAsync((String) Id);

                    if (_iconDb.IconBytes != null)
                    {
                        _icon = LoadIconFromBytes(_iconDb.IconBytes);
                    }
                }

            return _icon;
            
        }

        public static SKImage LoadIconFromBytes(Byte[] aBytes)
        {
            try
            {
                SKImage tIcon = null;

                tIcon = SKImage.FromBitmap(SKBitmap.Decode(aBytes));
                return tIcon;
            }
            catch (Exception ex)
            {
                // The exception returned by LoggingHelper.LogException is what gets thrown.
                throw LoggingHelper.LogException(ex, "", "LoadIconFromBytes");
            }
        }

        public void SetIcon(SKImage value)
        {
            _icon = value;
        }

        public void SetIconName()
        {
            // A bool formats as "True" or "False", so folder "Work", not favourite and name "Mail"
            // give "Work##False##Mail".
            _IconName = $"{FolderName}##{Favourite}##{DisplayName}";
        }

        public async Task SaveToDatabaseAsync()
        {
            var tBytes = await GetIcon();

            // Nothing is saved when no image can be resolved.
            if (tBytes == null)
                return;

            var tBytes2 = await SaveIconToBytesAsync();

            byte[] tIconBytes = tBytes2;

            var tIconDb = new IconDb
            {
                UserId = (int) StaticSettings.UserId,
                Name = _IconName,
                IconBytes = tIconBytes
            };

            Id = await tIconDb.SaveToDbAsync();
        }

        public async Task DeleteFromDatabaseAsync()

        {
           
            await IconDb.DeleteFromDbAsync(Id);
        }

        /// <summary>
        /// Does nothing if bytes are already cached; with an Id the stored bytes are used,
        /// otherwise the current image is encoded as PNG.
        /// </summary>
        public async Task LoadBytes()
        {
            if (_bytes != null)
                return;
                
            if (Id != null)
            {
                IconDb tIconDb = new IconDb();
                await tIconDb.LoadFromDbAsync((String) Id);
                _bytes = tIconDb.IconBytes;
            }
            else
            {
                var tSKImage = await GetIcon();

                if (tSKImage != null)
                {
                    var data = tSKImage.Encode(SKEncodedImageFormat.Png, 90);
                    _bytes = data.ToArray();
                }
            }
        }

        public void ClearBytes()
        {
            _bytes = null;
        }

        public Byte[] GetBytes()
        {
            return _bytes;
        }

        /// <summary>
        /// Prefers bytes held by _iconDb, then loads them by Id if none are cached; when GetIcon
        /// decodes those pending bytes it clears them, so the returned array is the fresh PNG
        /// encoding.
        /// </summary>
        public async Task<Byte[]> SaveIconToBytesAsync()
        {
            if (_iconDb != null && _iconDb.IconBytes != null)
            {
                _bytes = _iconDb.IconBytes;
                return _bytes;
            }

            if (_bytes == null && Id != null)
            {
                if (_iconDb == null)
                    _iconDb = new IconDb();

                await _iconDb.LoadFromDbAsync((string) Id);
                _bytes = _iconDb.IconBytes;
            }

            var tSKImage = await GetIcon();

            if (tSKImage != null)
            {
                var data = tSKImage.Encode(SKEncodedImageFormat.Png, 90);
                _bytes = data.ToArray();
                return _bytes;
            }

            return _bytes;
        }

        /// <summary>
        /// Drops references to the image, the loaded record and the cached names and bytes,
        /// clearing the record's fields first.
        /// </summary>
        public void Dispose()
        {
            if (_icon != null)
            {
                _icon = null;
            }
            
            if (_iconDb != null)
            {
                _iconDb.IconBytes = null;
                _iconDb.Id = null;
                _iconDb.Name = null;
                _iconDb.Version = null;
                _iconDb = null;
            }
            
            _folderName = null;
            _displayName = null;
            _IconName = null;
            _bytes = null;
        }
    }
}
