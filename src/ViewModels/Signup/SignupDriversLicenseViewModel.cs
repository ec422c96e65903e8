/*
 * Drives the signup step in which the user supplies a photo of a driver's license and a selfie.
 * Each photo comes from the device camera and is compressed. It is saved to a file cache under a
 * name keyed by ClientId, and it is also kept base64-encoded in ImageStream under the key
 * "license" or "selfie". GetPhotosFromCacheAsync rebuilds the previews and the Has* flags from
 * those cached files. Uploading sends each ImageStream entry as its own request. After every entry
 * succeeds, the cached files are deleted and signup completeness is checked. Skipping also deletes
 * the cached files and then moves to the next step.
 */
using Zalraria.Helpers;
using Zalraria.Helpers.Signup;
using Zalraria.Models.Signup;
using Zalraria.Services.ImageCompressor;
using Zalraria.Services.Signup;
using Zalraria.ViewModels.Base;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Signup
{
    public class SignupDriversLicenseViewModel : SignupBaseViewModel
    {
        #region Constant declarations
        /// <summary>
        /// Used as the title of every alert this view model shows.
        /// </summary>
        private const string TitleModel = "Licencia de conducir";
        #endregion

        #region Private members
        private IImageCompressor _imageCompressor;
        private ISignupService _signupService;
        private ImageSource _selfieImage;
        private ImageSource _licensePhoto;
        private string _selfieImageSmall;
        /// <summary>
        /// Maps a document type, "license" or "selfie", to base64 image data waiting to be
        /// uploaded. Retaking a photo replaces its entry.
        /// </summary>
        private Dictionary<string, string> _imageStream;
        private bool _hasPhotos;
        private bool _hasLicense;
        private bool _hasSelfie;
        private bool _isUploading;
        /// <summary>
        /// Holds the latest camera result between capturing it and storing it in the cache. It is
        /// disposed once stored.
        /// </summary>
        private MediaFile _photo;
        private string _licenseFilename;
        private string _selfieFilename;
        #endregion

        #region Constructor
        /// <summary>
        /// Both services are resolved from the service locator at construction rather than passed
        /// in.
        /// </summary>
        public SignupDriversLicenseViewModel()
        {
            _imageCompressor = Locator.Instance.Resolve<IImageCompressor>();
            _signupService = Locator.Instance.Resolve<ISignupService>();
        }
        #endregion

        #region Public properties
        public ImageSource SelfieImage
        {
            get => _selfieImage;
            set => SetProperty(ref _selfieImage, value);
        }

        public ImageSource LicensePhoto
        {
            get => _licensePhoto;
            set => SetProperty(ref _licensePhoto, value);
        }

        public string SelfieImageSmall
        {
            get => _selfieImageSmall;
            set => SetProperty(ref _selfieImageSmall, value);
        }

        public Dictionary<string, string> ImageStream
        {
            get => _imageStream;
            set => SetProperty(ref _imageStream, value);
        }

        public bool HasPhotos
        {
            get => _hasPhotos;
            set => SetProperty(ref _hasPhotos, value);
        }

        public bool HasLicense
        {
            get => _hasLicense;
            set => SetProperty(ref _hasLicense, value);
        }

        public bool HasSelfie
        {
            get => _hasSelfie;
            set => SetProperty(ref _hasSelfie, value);
        }

        public bool IsUploading
        {
            get => _isUploading;
            set => SetProperty(ref _isUploading, value);
        }

        /// <summary>
        /// A new Command is built on every get. The shared TaskNotifier.IsRunning flag, not the
        /// command instance, is what stops two operations from overlapping. StatusText is cleared
        /// before each run.
        /// </summary>
        public ICommand TakePhotoDriverLicenseCommand => new Command(
            async () =>
            {
                if (TaskNotifier.IsRunning)
                {
                    return;
                }

                StatusText = string.Empty;
                TaskNotifier.IsRunning = true;

                await ExecuteTakePhotoDriverLicenseAsync();

                TaskNotifier.IsRunning = false;
            }
         );

        public ICommand TakeSelfieCommand => new Command(
            async () =>
            {
                if (TaskNotifier.IsRunning)
                {
                    return;
                }

                StatusText = string.Empty;
                TaskNotifier.IsRunning = true;

                await ExecuteTakeSelfieAsync();

                TaskNotifier.IsRunning = false;
            }
        );

        public ICommand UploadIdentificationCommand => new Command(
            async () =>
            {
                if (TaskNotifier.IsRunning)
                {
                    return;
                }

                StatusText = string.Empty;
                TaskNotifier.IsRunning = true;

                await ExecuteUploadIdentificationAsync();

                TaskNotifier.IsRunning = false;
            }
        );

        public ICommand SkipStepCommand => new Command(
            async () =>
            {
                if (TaskNotifier.IsRunning)
                {
                    return;
                }

                StatusText = string.Empty;
                TaskNotifier.IsRunning = true;

                await ExecuteSkipStepAsync();

                TaskNotifier.IsRunning = false;
            }
        );
        #endregion

        #region Overrides
        /// <summary>
        /// ImageStream is recreated before the cache is read. On every initialization,
        /// GetPhotosFromCacheAsync therefore re-encodes any cached photo from disk.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            ImageStream = new Dictionary<string, string>();

            await GetPhotosFromCacheAsync();

            //--Smallest Icons
            if (!string.IsNullOrWhiteSpace(UserEssentialInfo.PersonalData?.Sex))
            {
                if (UserEssentialInfo.PersonalData.Sex.Equals("F"))
                {
                    SelfieImageSmall = "ic_selfie_woman";
                }
                else
                {
                    SelfieImageSmall = "ic_selfie_man";
                }
            }
            else
            {
                SelfieImageSmall = "ic_camera_small";
            }

            await base.InitializeAsync(navigationData);
        }
        #endregion

        #region Private methods
        async Task ExecuteTakePhotoDriverLicenseAsync()
        {
            await ExecuteTakePhotoAsync("license");
        }

        async Task ExecuteTakeSelfieAsync()
        {
            await ExecuteTakePhotoAsync("selfie");
        }

        /// <summary>
        /// Reads the camera stream fully, compresses it, then stores the same compressed bytes in
        /// two places: base64 under photoType in ImageStream, overwriting any earlier shot, and a
        /// cache file. For ClientId 42 and "selfie" the file is id-selfie-42.jpg, which is the name
        /// GetPhotosFromCacheAsync looks for.
        /// </summary>
        async Task StorePhotoInCacheAsync(string photoType)
        {
            var streamArray = await ConvertImageToArrayAsync(_photo.GetStream());
            var compressedImage = _imageCompressor.CompressImage(streamArray);

            if (ImageStream.ContainsKey(photoType))
            {
                ImageStream[photoType] = Convert.ToBase64String(compressedImage);
            }
            else
            {
                ImageStream.Add(photoType, Convert.ToBase64String(compressedImage));
            }

            await FileCache.SaveFile(compressedImage, $"id-{photoType}-{AppSettings.ClientId}.jpg");
        }

        /// <summary>
        /// For the license and then the selfie, a cached file sets the preview image and the flag.
        /// It also adds an ImageStream entry from the file bytes, but only if that key is still
        /// missing. A missing file clears the flag but leaves any ImageStream entry in place.
        /// HasPhotos is true only when both files exist.
        /// </summary>
        async Task GetPhotosFromCacheAsync()
        {
            //--License
            _licenseFilename = $"id-license-{AppSettings.ClientId}.jpg";
            var licenseFilePath = await FileCache.CheckCache(_licenseFilename);
            if (!string.IsNullOrEmpty(licenseFilePath))
            {
                LicensePhoto = ImageSource.FromFile(licenseFilePath);
                HasLicense = true;

                // An existing entry is kept as is, so the compressed bytes just stored by
                // StorePhotoInCacheAsync are not read back from disk.
                if (!ImageStream.ContainsKey("license"))
                {
                    //--Convert the image to base64 format for upload
                    var stream = await FileCache.GetFile(_licenseFilename);
                    var licenseArray = await ConvertImageToArrayAsync(stream);
                    ImageStream.Add("license", Convert.ToBase64String(licenseArray));
                }
            }
            else
            {
                HasLicense = false;
            }

            //--Selfie
            _selfieFilename = $"id-selfie-{AppSettings.ClientId}.jpg";
            var selfieFilePath = await FileCache.CheckCache(_selfieFilename);
            if (!string.IsNullOrEmpty(selfieFilePath))
            {
                SelfieImage = ImageSource.FromFile(selfieFilePath);
                HasSelfie = true;

                if (!ImageStream.ContainsKey("selfie"))
                {
                    //--Convert the image to base64 format for upload
                    var stream = await FileCache.GetFile(_selfieFilename);
                    var selfieArray = await ConvertImageToArrayAsync(stream);
                    ImageStream.Add("selfie", Convert.ToBase64String(selfieArray));
                }
            }
            else
            {
                HasSelfie = false;
            }

            HasPhotos = HasLicense && HasSelfie;
        }

        /// <summary>
        /// Deletes only the files that CheckCache reports as present. ImageStream is not changed
        /// here.
        /// </summary>
        async Task DeleteCachedPhotosAsync()
        {
            //--License
            _licenseFilename = $"id-license-{AppSettings.ClientId}.jpg";
            var licenseFilePath = await FileCache.CheckCache(_licenseFilename);
            if (!string.IsNullOrEmpty(licenseFilePath))
            {
                await FileCache.DeleteFile(_licenseFilename);
            }

            //--Selfie
            _selfieFilename = $"id-selfie-{AppSettings.ClientId}.jpg";
            var selfieFilePath = await FileCache.CheckCache(_selfieFilename);
            if (!string.IsNullOrEmpty(selfieFilePath))
            {
                await FileCache.DeleteFile(_selfieFilename);
            }
        }

        /// <summary>
        /// Takes ownership of the given stream and disposes it after copying it completely into
        /// memory.
        /// </summary>
        async Task<byte[]> ConvertImageToArrayAsync(Stream stream)
        {
            using (Stream mediaStream = stream)
            {
                using (MemoryStream memStream = new MemoryStream())
                {
                    await mediaStream.CopyToAsync(memStream);
                    return memStream.ToArray();
                }
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// sender is used both as the camera file name and as the ImageStream and cache key. It
        /// therefore has to be "license" or "selfie" for GetPhotosFromCacheAsync to find the
        /// result.
        /// </summary>
        async Task ExecuteTakePhotoAsync(string sender)
        {
            var directory = "zalraria_files";
            var fileName = $"{sender}.jpg";
            try
            {
                // Only GetPhotosFromCacheAsync recomputes HasPhotos. If an exception reaches the
                // catch before that call, HasPhotos stays false.
                HasPhotos = false;

                await CrossMedia.Current.Initialize();

                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                // Permissions are requested only when at least one is missing, and the request
                // results replace both statuses.
                if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera, Permission.Storage });
                    cameraStatus = results[Permission.Camera];
                    storageStatus = results[Permission.Storage];
                }

                if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
                {
                    _photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        Directory = directory,
                        Name = fileName
                    });
                }
                else
                {
                    // If either permission is still not granted, the app settings page opens
                    // instead of the camera.
                    CrossPermissions.Current.OpenAppSettings();
                }

                // When _photo is null, the previews are rebuilt from the cache and nothing is
                // stored.
                if (_photo == null)
                {
                    await GetPhotosFromCacheAsync();
                    return;
                }

                // The photo must be stored before the refresh, so the new file exists and its
                // ImageStream entry is already in place.
                await StorePhotoInCacheAsync(sender);
                await GetPhotosFromCacheAsync();

                _photo.Dispose();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The only guard is that ImageStream is not empty, so a single photo is enough to start an
        /// upload.
        /// </summary>
        async Task ExecuteUploadIdentificationAsync()
        {
            //--No photos selected
            if (_imageStream.Count == 0)
            {
                await DialogService.ShowAlertAsync("Necesitamos que subas tus " +
                    "fotos para validar tu identidad.", TitleModel, "OK");
                return;
            }

            // Declared outside the try so the general catch can log the last document that was
            // attempted.
            SignupData identificationData = null;

            try
            {
                StatusText = "Procesando envío...";

                //--Can make ride
                var result = await CanExecuteRide();
                if (!result)
                {
                    return;
                }

                IsUploading = true;

                FirebaseAnalyticsService.TrackUploadId();

                //--Send each photo; stop at the first failure
                foreach (var photo in _imageStream)
                {
                    if (photo.Key.Equals("license"))
                    {
                        StatusText = "Enviando licencia...";
                    }
                    else
                    {
                        StatusText = "Enviando selfie...";
                    }

                    identificationData = new SignupData
                    {
                        IdentificationData = new IdentificationData
                        {
                            DocumentType = photo.Key,
                            ImageData = photo.Value
                        }
                    };

                    var response = await _signupService.SaveDocumentsIdentification(identificationData);
                    if (!response.Success)
                    {
                        await DialogService.ShowAlertAsync(response.ErrorMessage, TitleModel, "OK");
                        return;
                    }
                }

                // The cached files are deleted only after every document has been accepted.
                await DeleteCachedPhotosAsync();
                await CheckSignupCompleteness("agregar_ids");
            }
            catch (HttpRequestException httpEx)
            {
                // A message containing "timeout", in any letter case, gets a connectivity alert.
                // Any other HTTP error shows its own message, and both cases are reported.
                if (httpEx.Message.ToLower().Contains("timeout"))
                {
                    await DialogService.ShowAlertAsync("La conexión a Internet es limitada. " +
                        "Intenta de nuevo.", TitleModel, "OK");
                }
                else
                {
                    await DialogService.ShowAlertAsync(httpEx.Message, TitleModel, "OK");
                }

                await LoggerService.SendReport(httpEx);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // The trace and the report run on a background task that is not awaited, so the
                // alert below does not wait for logging.
                Task.Run(async () =>
                {
                    LoggerService.Trace("SignupCardPayment",
                        new Services.Logger.LoggerData
                        {
                            Level = "info",
                            Type = "manual",
                            CustomData = new List<string> {
                                JsonConvert.SerializeObject(identificationData)
                            }
                        },
                        false
                    );

                    string[] tags = { "SignupDriversLicenseVieModel", "DriversLicenese" };
                    await LoggerService.SendReport(ex, tags);
                });

                await DialogService.ShowAlertAsync("No pudimos completar esa petición.",
                    TitleModel, "OK");
            }
            finally
            {
                // Runs on every path after the empty-photos check, including the CanExecuteRide
                // return and the failed-response return.
                IsBusy = false;
                IsUploading = false;
            }
        }

        /// <summary>
        /// Records the skip event, deletes the cached photos and moves to the next step. A later
        /// visit to this step therefore finds no cached previews.
        /// </summary>
        async Task ExecuteSkipStepAsync()
        {
            try
            {
                //--Can make ride
                var result = await CanExecuteRide();
                if (!result)
                {
                    return;
                }

                FirebaseAnalyticsService.TrackSignUpSkip("agregar_ids");

                //--Clean photos
                await DeleteCachedPhotosAsync();

                //--Update personal info settings
                await SignupHelper.NavigateToNextSignupStepAsync("agregar_ids");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.",
                    TitleModel, "OK");
                await LoggerService.SendReport(ex);
            }
        }

        #endregion
    }
}
