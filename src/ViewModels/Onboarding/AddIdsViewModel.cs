/*
 * Runs the identity step of onboarding, where the user takes two camera photos, one of a license
 * and one selfie. Each photo is compressed and kept as a base64 string in ImageStream under the
 * key "license" or "selfie". The compressed bytes are also saved to a file cache named by photo
 * type and client id, so the photos survive when the page is initialized again. GetPhotosFromCache
 * rebuilds the previews, the flags and any missing dictionary entries from those files. Uploading
 * sends every dictionary entry to ProfileService, then deletes the cache and navigates. Skipping
 * deletes the cache and navigates without uploading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Zalraria.Helpers;
using Zalraria.Models.Onboarding;
using Zalraria.Services.ImageCompressor;
using Zalraria.ViewModels.Base;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Onboarding
{
    public class AddIdsViewModel : OnboardingBaseViewModel
    {
        private IImageCompressor _imageCompressor;
        /// <summary>
        /// Loaded in InitializeAsync rather than the constructor, so each visit reads the current
        /// account.
        /// </summary>
        private SignupAccount _newUser { get; set; }

        private ImageSource _userIdImage;
        public ImageSource UserIdImage
        {
            get { return _userIdImage; }
            set { SetProperty(ref _userIdImage, value); }
        }

        private ImageSource _licensePhoto;
        public ImageSource LicensePhoto
        {
            get { return _licensePhoto; }
            set { SetProperty(ref _licensePhoto, value); }
        }


        /// <summary>
        /// Maps "license" or "selfie" to the base64 of compressed JPEG bytes. It stays null until
        /// InitializeAsync creates it, and at most two keys are ever added.
        /// </summary>
        private Dictionary<string, string> _imageStream = null;
        public Dictionary<string, string> ImageStream
        {
            get { return _imageStream; }
            set { SetProperty(ref _imageStream, value); }
        }

        private bool _hasPhotos;
        /// <summary>
        /// True only when both the license and the selfie are present; recomputed at the end of
        /// GetPhotosFromCache.
        /// </summary>
        public bool HasPhotos
        {
            get { return _hasPhotos; }
            set { SetProperty(ref _hasPhotos, value); }
        }

        private bool _hasLicense;
        public bool HasLicense
        {
            get { return _hasLicense; }
            set { SetProperty(ref _hasLicense, value); }
        }

        private bool _hasSelfie;
        public bool HasSelfie
        {
            get { return _hasSelfie; }
            set { SetProperty(ref _hasSelfie, value); }
        }

        private bool _isUploading;
        public bool IsUploading
        {
            get { return _isUploading; }
            set { SetProperty(ref _isUploading, value); }
        }

        /// <summary>
        /// Holds the most recent camera capture between TakePhotoAsync and StorePhotoInCache, and
        /// is disposed after it has been stored.
        /// </summary>
        private MediaFile Photo;
        private string _licenseFilename;
        private string _selfieFilename;
        public AddIdsViewModel(IImageCompressor imageCompressor)
        {
            _imageCompressor = imageCompressor;
        }

        /// <summary>
        /// Order matters: the account and a new dictionary must exist before the cache is read. The
        /// placeholder selfie icon is set only when no cached selfie was found.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            await Locator.Instance.Resolve<SignupProgressBarViewModel>()
                .InitializeAsync("agregar_ids");
            
            _newUser = OnboardingHelper.GetOrUpdateSignupAccount();

            // A fresh dictionary on each initialization means its entries are rebuilt only from
            // the files currently in the cache.
            ImageStream = new Dictionary<string, string>();
            await GetPhotosFromCache();

            if (!HasSelfie)
            {
                // Uses "IcSelfieF.png" when the profile's Sex equals "F". It uses "IcSelfieM.png"
                // otherwise, including when no account is loaded.
                UserIdImage = _newUser != null && _newUser.Profile.Sex.Equals("F") ? "IcSelfieF.png" : "IcSelfieM.png";
            }

            await base.InitializeAsync(navigationData);
        }
        
        #region -- Public Commands -- 
        private ICommand _takePhotoFrontCommand;
        public ICommand TakePhotoFrontCommand =>
            _takePhotoFrontCommand ?? (_takePhotoFrontCommand = new Command(async () => await ExecuteTakePhotoIdFrontCommand()));

        private ICommand _takeSelfieIdCommand;
        public ICommand TakeSelfieIdCommand =>
            _takeSelfieIdCommand ?? (_takeSelfieIdCommand = new Command(async () => await ExecuteTakeSelfieIdCommand()));
        #endregion

        #region -- Private helpers --
        private async Task ExecuteTakePhotoIdFrontCommand()
        {
            await ExecuteTakePhotoCommand("license");
        }

        private async Task ExecuteTakeSelfieIdCommand()
        {
            await ExecuteTakePhotoCommand("selfie");
        }

        /// <summary>
        /// Reads the captured photo into bytes, compresses them, and stores the base64 under
        /// photoType, replacing any earlier entry. It then writes the compressed bytes to a file;
        /// for a client id of 42 and type "license", that file is "id-license-42.jpg", the same
        /// name GetPhotosFromCache looks for.
        /// </summary>
        private async Task StorePhotoInCache(string photoType)
        {
            var photoBytes = await ConvertImageToArray(Photo.GetStream());
            var compressedBytes = _imageCompressor.CompressImage(photoBytes);
            
            if(ImageStream.ContainsKey(photoType))
                ImageStream[photoType] = Convert.ToBase64String(compressedBytes);
            else 
                ImageStream.Add(photoType, Convert.ToBase64String(compressedBytes));

            await FileCache.SaveFile(compressedBytes, $"id-{photoType}-{AppSettings.ClientId}.jpg");
        }

        /// <summary>
        /// CheckCache returns a non-empty path when the file exists, and that path becomes the
        /// preview source. The file is read and compressed into the dictionary only when its key is
        /// missing. After a fresh capture the key is already present, so that read is skipped; on a
        /// new initialization the file is read instead.
        /// </summary>
        private async Task GetPhotosFromCache()
        {
            _licenseFilename = "id-license-" + AppSettings.ClientId + ".jpg";
            var licenseCache = await FileCache.CheckCache(_licenseFilename, "");

            if (!string.IsNullOrEmpty(licenseCache))
            {
                LicensePhoto = ImageSource.FromFile(licenseCache);
                HasLicense = true;

                if (!ImageStream.ContainsKey("license"))
                {
                    var fStream = await FileCache.GetFile(_licenseFilename);
                    var bArray = await ConvertImageToArray(fStream);
                    // The cached file already holds compressed bytes, and they are compressed
                    // again before being encoded.
                    var compressedArray = _imageCompressor.CompressImage(bArray);

                    ImageStream.Add("license", Convert.ToBase64String(compressedArray));    
                }   
            }
            else
            {
                HasLicense = false;
            }

            _selfieFilename = "id-selfie-" + AppSettings.ClientId + ".jpg";
            var selfieCache = await FileCache.CheckCache(_selfieFilename, "");

            if (!string.IsNullOrEmpty(selfieCache))
            {
                UserIdImage = ImageSource.FromFile(selfieCache);
                HasSelfie = true;

                if (!ImageStream.ContainsKey("selfie"))
                {
                    var fStream = await FileCache.GetFile(_selfieFilename);
                    var bArray = await ConvertImageToArray(fStream);
                    var compressedArray = _imageCompressor.CompressImage(bArray);

                    ImageStream.Add("selfie", Convert.ToBase64String(compressedArray));
                }
            }
            else
            {
                HasSelfie = false;
            }

            HasPhotos = HasLicense && HasSelfie;
        }

        /// <summary>
        /// Removes whichever of the two cached files exist. ImageStream and the preview images are
        /// left as they are.
        /// </summary>
        private async Task DeleteCachedPhotos()
        {
            _licenseFilename = "id-license-" + AppSettings.ClientId + ".jpg";
            var licenseCache = await FileCache.CheckCache(_licenseFilename, "");

            if (!string.IsNullOrEmpty(licenseCache))
            {
                await FileCache.DeleteFile(_licenseFilename);
            }

            _selfieFilename = "id-selfie-" + AppSettings.ClientId + ".jpg";
            var selfieCache = await FileCache.CheckCache(_selfieFilename, "");

            if (!string.IsNullOrEmpty(selfieCache))
            {
                await FileCache.DeleteFile(_selfieFilename);
            }
        }

        /// <summary>
        /// The using block disposes the stream passed in as well as the memory buffer, so callers
        /// must not use that stream afterwards.
        /// </summary>
        private async Task<byte[]> ConvertImageToArray(Stream stream)
        {
            using (var mediaStream = stream)
            using (var memStream = new MemoryStream())
            {
                await mediaStream.CopyToAsync(memStream);
                return memStream.ToArray();
            }
        }

        /// <summary>
        /// sender serves as both the dictionary key and the file-name stem. HasPhotos is cleared
        /// while the camera is open and recomputed by GetPhotosFromCache after a successful
        /// capture.
        /// </summary>
        private async Task ExecuteTakePhotoCommand(string sender)
        {
            string fileName = sender + ".jpg";
            
            if (IsBusy) return;
            
            try
            {
                HasPhotos = false;
                IsBusy = true;

                await CrossMedia.Current.Initialize();

                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                // Permissions are requested only when either one is not already granted, and the
                // request result replaces both statuses.
                if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
                {
                    var statusList = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera, Permission.Storage);
                    cameraStatus = statusList[Permission.Camera];
                    storageStatus = statusList[Permission.Storage];
                }
                
                if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
                {
                    Photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        Directory = "zalraria_files",
                        Name = fileName
                    });
                }
                else
                {
                    // When either permission is still denied, the app settings page is opened so
                    // the user can grant access.
                    CrossPermissions.Current.OpenAppSettings();
                }
                
                // A cancelled capture leaves no photo, so nothing is stored and the cached state
                // stays as it was.
                if (Photo == null)
                {
                    IsBusy = false;
                    return;
                }

                await StorePhotoInCache(sender);
                await GetPhotosFromCache();

                Photo.Dispose();
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private ICommand uploadIdentificationPhotoCommand;
        public ICommand UploadIdentificationPhotoCommand =>
            uploadIdentificationPhotoCommand ?? (uploadIdentificationPhotoCommand = new Command(async () => await ExecuteUploadIdentificationPhotoAsync()));

        /// <summary>
        /// Requires a connection and at least one photo in the dictionary; one photo is enough for
        /// the count check. On success it saves the account, runs the completeness check, clears
        /// the cache and navigates.
        /// </summary>
        private async Task ExecuteUploadIdentificationPhotoAsync()
        {
            var hasConnection = await CanExecute();
            
            if (!hasConnection)
            {
                return;
            }
            
            // Reads the backing field, which InitializeAsync has set to a new dictionary.
            if(_imageStream.Count == 0)
            {
                await DialogService.ShowAlertAsync("Necesitamos que subas tus fotos para validar tu identidad ", "¡Ups!", "OK");
                return;
            }

            try
            {
                IsBusy = true;
                IsUploading = true;
                HasPhotos = false;

                FirebaseAnalyticsService.TrackUploadId();

                // Uploads one request per photo, in sequence. If a request throws, the remaining
                // entries are not sent and the cache is not deleted, so the photos are still there
                // for another attempt.
                foreach (KeyValuePair<string, string> ib in _imageStream)
                {
                    await ProfileService.UploadIdentificationPhoto(ib.Key, ib.Value, OnboardingHelper.GetOnboardingStepFromTag("agregar_ids"));
                }
                
                OnboardingHelper.GetOrUpdateSignupAccount(_newUser);                
                
                await CheckSignupCompleteness("agregar_ids");
                await DeleteCachedPhotos();
                await OnboardingHelper.NavigateToNextOnboardingStepAsync("");
            }
            catch(HttpRequestException httpEx)
            {
                // A timeout is detected by a case-insensitive match on the exception message and
                // gets a limited-connection alert.
                if(httpEx.Message.ToLower().Contains("timeout"))
                {
                    await DialogService.ShowAlertAsync("La conexión a Internet es limitada. Intenta de nuevo.", "¡Ups!", "OK");
                }
                else
                {
                    await DialogService.ShowAlertAsync(httpEx.Message, "¡Ups!", "OK");
                }

                await LoggerService.SendReport(httpEx);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                await DialogService.ShowAlertAsync(ex.Message, "¡Ups!", "OK");
                await LoggerService.SendReport(ex);
            }
            finally
            {
                // HasPhotos is set back to true here whatever the outcome of the upload.
                IsBusy = false;
                IsUploading = false;
                HasPhotos = true;
            }
        }

        private ICommand skipUploadIdentificationPhotoCommand;
        public ICommand SkipUploadIdentificationPhotoCommand =>
            skipUploadIdentificationPhotoCommand ?? (skipUploadIdentificationPhotoCommand = new Command(async () => await ExecuteSkipUploadIdentificationPhotoAsync()));

        /// <summary>
        /// Records the skip, saves the account, deletes any cached photos so they are not reloaded
        /// on a later visit, and navigates with the "agregar_ids" tag.
        /// </summary>
        private async Task ExecuteSkipUploadIdentificationPhotoAsync()
        {
            if (IsBusy) return;

            try
            {
                IsBusy = true;
                FirebaseAnalyticsService.TrackSignUpSkip("agregar_ids");
                OnboardingHelper.GetOrUpdateSignupAccount(_newUser);
                await DeleteCachedPhotos();
                
                await OnboardingHelper.NavigateToNextOnboardingStepAsync("agregar_ids");
            }
            catch (Exception ex) 
            {
                Console.WriteLine(ex);
                await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
                await LoggerService.SendReport(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion
    }
}
