/*
 * Drives the finish-ride photo screen. A native camera view takes the photo, and the Xamarin media
 * plugin (CrossMedia) takes over in four cases: the feature is off, the camera fails to open
 * within 3 seconds, the preview fails, or capture fails twice (once on iOS). SetCameraView must
 * run before InitializeAsync, because InitializeAsync reads the camera view and the timing record
 * that SetCameraView creates. Both paths end in HandleOnFinishCapturePhoto, which shows the photo
 * and stores it as Base64 on the ride view model. FinishRideAsync then finishes the ride on the
 * server and closes the modal, and per-path error flags feed SendErrorReport.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Zalraria.Services.ImageCompressor;
using Zalraria.Services.Logger;
using Zalraria.ViewModels.Base;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Zalraria.Controls;
using Zalraria.Views;

namespace Zalraria.ViewModels
{
    public class FinishRideTakePhotoViewModel : BaseViewModel
    {
        #region Attributes
        /// <summary>
        /// Assigned by SetCameraView. InitializeAsync, CapturePhoto and SendErrorReport dereference
        /// it, so it must be set before any of them runs.
        /// </summary>
        private CameraView _cameraView;
        private bool _isTogglingImageSuggestion;

        /// <summary>
        /// These per-path failure flags and their exceptions are only ever set to true, never
        /// cleared. SendErrorReport chooses which report to send from their combination.
        /// </summary>
        private bool _errorOnCameraNative;
        private Exception _exceptionInCameraNative;

        private bool _errorOnCrossMedida;
        private Exception _exceptionInCrossMedia;

        /// <summary>
        /// Becomes true once the plugin path has started. HandleOnFinishCapturePhoto uses it to
        /// charge a failure to the right path and to leave reporting to CrossMediaTakePhoto.
        /// HandleOnErrorPreviewCamera ignores preview errors once it is set.
        /// </summary>
        private bool _intentCrossMedia = false;

        /// <summary>
        /// An Exception kept only for its Data dictionary. It serves as a timestamp log shared with
        /// the camera view and is sent as the timing report when neither path failed.
        /// </summary>
        private Exception _TimeDataAtTakePhoto = null;

        /// <summary>
        /// Holds the path of the photo saved by the plugin, which is deleted on close and after the
        /// ride is finished. It stays empty on the native path.
        /// </summary>
        private String _fileNameCapturedPhoto = string.Empty;

        public bool _isNavigatingOnError = false;

        /// <summary>
        /// Measures from the capture tap until the photo is handled or native capture throws. The
        /// elapsed time is reported as "Total time".
        /// </summary>
        private readonly Stopwatch _stopWatchToTimeTotal = new Stopwatch();

        private FormattedString _statusFormatted;
        private bool _suggestionImageExist;
        private bool _showSuggestionImage;
        private bool _showDestination;
        private bool _showButtonTakePhoto;
        private bool _showButtonFinishRide;
        private bool _showCapturedPhoto;
        private ImageSource _capturedPhoto;
        #endregion

        #region Constructor
        /// <summary>
        /// Starts with the overlay on and the take-photo button, destination and finish button
        /// hidden. InitializeAsync clears the overlay and shows the take-photo button, and a
        /// captured photo reveals the rest.
        /// </summary>
        public FinishRideTakePhotoViewModel()
        {
            //Para activar el overlay de carga
            TaskNotifier.IsRunning = true;

            LoggerService.TraceAndDebug($"*******(Forms) Creator {nameof(FinishRideTakePhotoViewModel)}");

            //Este es el valor por defecto, pero si el popColse MSG si tiene imagen,
            //la cambia
            ShowSuggestionImage = true;

            ShowButtonTakePhoto = false;
            ShowDestination = false;
            ShowButtonFinishRide = false;
        }
        #endregion

        #region Props
        private MainMapViewModel _mmvm => Locator.Instance.Resolve<MainMapViewModel>();
        /// <summary>
        /// Resolved from the locator on every access rather than cached in a field.
        /// </summary>
        private RideViewModel _rideViewModel => Locator.Instance.Resolve<RideViewModel>();

        #endregion

        /// <summary>
        /// Handlers are wired only while OnOpenedCamera is still null, so a view that is already
        /// wired keeps its existing handlers. A new timing record is created on every call.
        /// </summary>
        public void SetCameraView(CameraView cameraView)
        {
            LoggerService.TraceAndDebug($"*******(Forms) SetCameraView {nameof(FinishRideTakePhotoViewModel)}");
            _cameraView = cameraView;
            _TimeDataAtTakePhoto = new Exception("TimeDataProcessTakePhoto");

            // Exception.Data returns the same dictionary object each time, so timestamps written
            // by the camera view end up in the report sent by SendErrorReport.
            _cameraView.TimeDataTakingPhoto = _TimeDataAtTakePhoto.Data;
            
            if (_cameraView.OnOpenedCamera == null)
            {
                _cameraView.OnOpenedCamera = HandleOnOpenedCamera;
                _cameraView.OnErrorCamera = HandleOnErrorCamera;
                _cameraView.OnFinishCapturePhoto = HandleOnFinishCapturePhoto;
                _cameraView.OnErrorCapturePhoto = HandleOnErrorCapturePhoto;
                _cameraView.OnErrorPreviewCamera = HandleOnErrorPreviewCamera;
            }
        }

        /// <summary>
        /// navigationData must be a boxed bool that says whether the suggestion image starts
        /// visible. The unboxing cast throws for anything else, including null.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            //Para activar el overlay de carga
            TaskNotifier.IsRunning = true;

            AppSettings.CrossMediaActive = false;
            LoggerService.TraceAndDebug($"*******(Forms) InitializeAsync {nameof(FinishRideTakePhotoViewModel)} , {DateTime.Now:HH:mm:ss.fff}");
           
            await base.InitializeAsync(null);

            var showImageSuggestionOnStart = (bool)navigationData;

            SuggestionImageExists = !string.IsNullOrWhiteSpace(_rideViewModel.RecommendationImageSource);

            // Example: with no recommendation image, or with false passed in, the image is hidden.
            // Only when both hold does it keep the constructor's visible default.
            if (!SuggestionImageExists || !showImageSuggestionOnStart)
                ShowSuggestionImage = false;

            ShowButtonTakePhoto = true;
            ShowCapturedPhoto = false;
            CapturedPhoto = string.Empty;
            _intentCrossMedia = false;

            // With the native camera disabled, the plugin opens directly. The native error flag
            // stays clear, so a plugin failure here is reported as plugin-only.
            if (!_cameraView.FeatureCameraViewEnabled)
            {
                LoggerService.TraceAndDebug($"*******(Forms) InitializeAsync FinishRideTakePhotoViewMode; Global=>{AppSettings.FeatureCameraViewEnabled_Global}, User=>{AppSettings.FeatureCameraViewEnabled_User}");
                await CrossMediaTakePhoto(false);
            }
            else
            {
                var signaled = true;

                // On platforms other than iOS, this blocks the calling thread for up to 3000 ms.
                // It waits until HandleOnOpenedCamera or HandleOnErrorCamera sets the view's reset
                // event. iOS skips the wait and counts as signaled.
                if (Device.RuntimePlatform != Device.iOS)
                    signaled = FinishRideTakePhotoView.mre.WaitOne(3000);


                LoggerService.TraceAndDebug($"*******(Forms) Continue FinishRideTakePhotoViewMode; {DateTime.Now:HH:mm:ss.fff}, signaled=>{signaled}, HappenedErrorOpeningCamera=>{_cameraView.HappenedErrorOpeningCamera}");

                // A timeout (signaled false) or a reported open error marks the native path as
                // failed before falling back. A later plugin failure therefore sends the combined
                // report.
                if (_cameraView.HappenedErrorOpeningCamera || !signaled)
                {
                    _errorOnCameraNative = true;
                    _exceptionInCameraNative = new Exception("Error al abrir la camara");
                    LoggerService.TraceAndDebug("*******(Forms) Error al abrir la camara");
                    await CrossMediaTakePhoto();
                }


                
            }
            

            // On the fallback paths, CrossMediaTakePhoto has already cleared the overlay in its
            // finally block.
            TaskNotifier.IsRunning = false;
        }

        #region Props
        public string TitleView => "Termina tu viaje";
        public FormattedString StatusFormatted
        {
            get => _statusFormatted;
            set => SetProperty(ref _statusFormatted, value);
        }
        public bool SuggestionImageExists
        {
            get => _suggestionImageExist;
            set => SetProperty(ref _suggestionImageExist, value);
        }
        public bool ShowSuggestionImage
        {
            get => _showSuggestionImage;
            set => SetProperty(ref _showSuggestionImage, value);
        }
        public bool ShowDestination
        {
            get => _showDestination;
            set => SetProperty(ref _showDestination, value);
        }
        public bool ShowButtonTakePhoto
        {
            get => _showButtonTakePhoto;
            set => SetProperty(ref _showButtonTakePhoto, value);
        }
        public bool ShowButtonFinishRide
        {
            get => _showButtonFinishRide;
            set => SetProperty(ref _showButtonFinishRide, value);
        }
        public bool ShowCapturedPhoto
        {
            get => _showCapturedPhoto;
            set => SetProperty(ref _showCapturedPhoto, value);
        }
        public ImageSource CapturedPhoto
        {
            get => _capturedPhoto;
            set => SetProperty(ref _capturedPhoto, value);
        }
        #endregion

        /// <summary>
        /// Counts native capture failures over the life of this view model.
        /// HandleOnErrorCapturePhoto falls back to the plugin on the second one.
        /// </summary>
        int countErrorsCapturePhoto = 0;
        #region Commands
        /// <summary>
        /// A new command is created on every property read. TaskNotifier.IsRunning doubles as the
        /// reentrancy guard, so a tap while any operation is running is ignored.
        /// </summary>
        public ICommand CloseCommand => new Command(async () =>
        {
            if (TaskNotifier.IsRunning)
                return;

            TaskNotifier.IsRunning = true;

            StatusText = string.Empty;
            await ExecuteCloseAsync();

            TaskNotifier.IsRunning = false;
        });
        /// <summary>
        /// The canExecute predicate reads the toggle flag. The 250 ms delay keeps the flag set for
        /// a short while after the visibility flips.
        /// </summary>
        public ICommand TapCommand => new Command(async () =>
        {
            _isTogglingImageSuggestion = true;
            await ExecuteTapAsync();
            await Task.Delay(TimeSpan.FromMilliseconds(250));
            _isTogglingImageSuggestion = false;
        }, () => !_isTogglingImageSuggestion);
        public ICommand SwipeUpCommand => new Command(async () =>
        {
            _isTogglingImageSuggestion = true;
            await ExecuteSwipeUpAsync();
            _isTogglingImageSuggestion = false;
        }, () => !_isTogglingImageSuggestion);
        public ICommand SwipeDownCommand => new Command(async () =>
        {
            _isTogglingImageSuggestion = true;
            await ExecuteSwipeDownAsync();
            _isTogglingImageSuggestion = false;
        }, () => !_isTogglingImageSuggestion);
        /// <summary>
        /// This command does not clear IsRunning. TakePhoto is not awaited, so the overlay stays on
        /// until HandleOnFinishCapturePhoto, HandleOnErrorCapturePhoto or the catch block in
        /// CapturePhoto clears it.
        /// </summary>
        public ICommand CapturePhotoCommand => new Command(async () =>
        {
            if (TaskNotifier.IsRunning)
                return;

            TaskNotifier.IsRunning = true;

            StatusText = string.Empty;
            await CapturePhoto();

        });
        public ICommand FinishRideCommand => new Command(async () =>
        {
            if (TaskNotifier.IsRunning)
                return;

            TaskNotifier.IsRunning = true;

            StatusText = string.Empty;
            await FinishRideAsync();

            TaskNotifier.IsRunning = false;
        });
        #endregion

        #region Execute Methods
        /// <summary>
        /// Shared by the close button, a plugin call that returns no photo, and the server-finish
        /// callback. It deletes any plugin photo, raises OnCloseView and then pops the modal.
        /// </summary>
        async Task ExecuteCloseAsync()
        {

            //Borrar la imagen si existe
            if (!String.IsNullOrWhiteSpace(_fileNameCapturedPhoto) && File.Exists(_fileNameCapturedPhoto))
                File.Delete(_fileNameCapturedPhoto);


            OnCloseView?.Invoke();
            await NavigationService.PopModalAsync();
        }
        /// <summary>
        /// The tap and both swipe commands all route here, so every gesture just flips the
        /// suggestion image's visibility.
        /// </summary>
        async Task ExecuteTapAsync()
        {
            ShowSuggestionImage = !ShowSuggestionImage;
        }
        async Task ExecuteSwipeUpAsync()
        {
            await ExecuteTapAsync();
        }
        async Task ExecuteSwipeDownAsync()
        {
            await ExecuteTapAsync();
        }
        /// <summary>
        /// Restarts the total-time stopwatch and writes the tap time into the timing record, then
        /// asks the native camera for a photo. The result arrives later through
        /// HandleOnFinishCapturePhoto or HandleOnErrorCapturePhoto.
        /// </summary>
        async Task CapturePhoto()
        {
            _stopWatchToTimeTotal.Reset();
            _stopWatchToTimeTotal.Start();

            LoggerService.TraceAndDebug($"*******(Forms) {nameof(CapturePhoto)} {nameof(FinishRideTakePhotoViewModel)} {DateTime.Now:HH:mm:ss.fff}");
            _TimeDataAtTakePhoto.Data[$"(Forms){nameof(CapturePhoto)} {nameof(FinishRideTakePhotoViewModel)}"] = $"{DateTime.Now:HH:mm:ss.fff}";

            if (ShowSuggestionImage)
                ShowSuggestionImage = false;

            StatusText = $"Mantén tu celular fijo...";

            try
            {
                _cameraView.TakePhoto();
            }
            catch (Exception ex)
            {
                _errorOnCameraNative = true;
                _exceptionInCameraNative = ex;
                StatusText = string.Empty;
                _stopWatchToTimeTotal.Stop();
                await CrossMediaTakePhoto();

                TaskNotifier.IsRunning = false;

            }
        }
        /// <summary>
        /// Shows a two-line status, one bold line and one white line, then has the ride view model
        /// finish the ride on the server.
        /// </summary>
        async Task FinishRideAsync()
        {
            LoggerService.TraceAndDebug($">>>>>> Foto tomada, a terminar Viaje");

            //Mostrar que esta terminando el viaje
            FormattedString fs = new FormattedString();

            fs.Spans.Add(new Span { Text = "Estamos terminando tu viaje...", FontAttributes = FontAttributes.Bold });
            fs.Spans.Add(new Span { Text = Environment.NewLine });
            fs.Spans.Add(new Span { Text = "Mantén tu app abierta", TextColor = Color.White });

            StatusFormatted = fs;
            Stopwatch sw = new Stopwatch();
            sw.Start();

            LoggerService.TraceAndDebug($"CanExecute Parcial: {sw.ElapsedMilliseconds}, IsBusy:{IsBusy}, hora: {DateTime.Now:hh:mm:ss.fff}");

            //Poner las variables del uso de la UI en null para evitar problemas
            StatusText = string.Empty;

            // Subscribing only around the awaited call lets the server finish close this screen
            // through ExecuteCloseAsync. Unsubscribing afterwards keeps repeated calls from adding
            // duplicate handlers.
            _rideViewModel.OnAfterFinishRideOnServer += CloseAfterFinishRideOnServer;
            await _rideViewModel.FinishOnServerAndUpdateUI();
            _rideViewModel.OnAfterFinishRideOnServer -= CloseAfterFinishRideOnServer;

            LoggerService.TraceAndDebug($"FinishRide Parcial: {sw.ElapsedMilliseconds}, IsBusy:{IsBusy}, hora: {DateTime.Now:hh:mm:ss.fff}");

            sw.Stop();

            // Deletes the photo only if the close callback has not already removed it.
            if (!String.IsNullOrWhiteSpace(_fileNameCapturedPhoto) && File.Exists(_fileNameCapturedPhoto))
            {
                LoggerService.TraceAndDebug($">>>>>> Borrando la foto del storage");
                File.Delete(_fileNameCapturedPhoto);
            }
        }
        /// <summary>
        /// AppSettings.CrossMediaActive is set while the plugin camera is open. A null result
        /// closes the screen; otherwise the image is read into memory, compressed and passed to
        /// HandleOnFinishCapturePhoto. Because _intentCrossMedia is set, that handler skips its own
        /// report, so the finally block here sends the only one.
        /// </summary>
        async Task CrossMediaTakePhoto(bool featureCameraViewEnabled = true)
        {
            LoggerService.TraceAndDebug($"*******(Forms) {nameof(CrossMediaTakePhoto)} {nameof(FinishRideTakePhotoViewModel)}");
            TaskNotifier.IsRunning = true;

            StatusText = string.Empty;
            ShowButtonTakePhoto = false;

            string fileName = $"{DateTime.Now.ToString("yyyy-MM-ss_HH-mm-ss-fff")}.jpg";

            try
            {
                _intentCrossMedia = true;
                await CrossMedia.Current.Initialize();
                AppSettings.CrossMediaActive = true;

                MediaFile Photo = await CrossMedia.Current.TakePhotoAsync(
                  new Plugin.Media.Abstractions.StoreCameraMediaOptions
                  {
                      Directory = "zalraria_files",
                      Name = fileName,
                  });

                AppSettings.CrossMediaActive = false;
                if (Photo == null)
                {
                    LoggerService.TraceAndDebug($"*******(Forms) {nameof(CrossMediaTakePhoto)} No hubo Foto");
                    await ExecuteCloseAsync();
                    return;
                }

                TaskNotifier.IsRunning = true;
                LoggerService.TraceAndDebug($"*******(Forms) {nameof(CrossMediaTakePhoto)} Si hubo Foto");

                if (ShowSuggestionImage)
                    ShowSuggestionImage = false;

                byte[] imageAsBytes = null;
                // The whole stream is copied into a byte array, so the bytes are still available
                // after Photo is disposed.
                using (Stream mediaStream = Photo.GetStream())
                {
                    using (MemoryStream memStream = new MemoryStream())
                    {
                        await mediaStream.CopyToAsync(memStream);
                        imageAsBytes = memStream.ToArray();
                    }

                }
                
                LoggerService.TraceAndDebug($"*******(Forms) {nameof(CrossMediaTakePhoto)} comprimiendo foto");
                var imageCompressor = Locator.Instance.Resolve<IImageCompressor>();
                imageAsBytes = imageCompressor.CompressImage(imageAsBytes);

                HandleOnFinishCapturePhoto(Photo.Path, imageAsBytes);

                _fileNameCapturedPhoto = Photo.Path;

                Photo.Dispose();
            }
            catch (Exception ex)
            {
                _errorOnCrossMedida = true;
                _exceptionInCrossMedia = ex;
                Console.WriteLine(ex);
                LoggerService.TraceAndDebug("*******(Forms) Error en el CrossMedia", new LoggerData { Level = "error", Type = "manual" });
            }
            finally
            {
                // Runs on success, on a null photo and on failure alike, then clears the overlay.
                SendErrorReport();
                TaskNotifier.IsRunning = false;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Example: the camera times out while opening (native flag), then the plugin throws
        /// (plugin flag). The native message and stack trace are logged, and the plugin exception
        /// is sent as ErrorOnCrossMediaAndCameraNative. With neither flag set, the total time is
        /// added to the timing record and the record is sent. Each send runs on Task.Run without
        /// being awaited.
        /// </summary>
        void SendErrorReport()
        {
            if (_errorOnCrossMedida && _errorOnCameraNative)
            {
                Task.Run(async () =>
                {
                    LoggerService.TraceAndDebug(_exceptionInCameraNative.Message, new LoggerData
                    {
                        Level = "error",
                        Type = "manual",
                        CustomData = new System.Collections.Generic.List<string>
                        {
                            _exceptionInCameraNative.StackTrace
                        }
                    });

                    await LoggerService.SendReport(_exceptionInCrossMedia, "FinishRideTakePhoto", "ErrorOnCrossMediaAndCameraNative", $"FeatureCameraViewEnabled=>{_cameraView.FeatureCameraViewEnabled}", $"FotoCaptura=>{ShowCapturedPhoto}");
                });
            }
            else
            {
                if (_errorOnCrossMedida)
                {
                    Task.Run(async () =>
                    {
                        await LoggerService.SendReport(_exceptionInCrossMedia, "FinishRideTakePhoto", "ErrorOnCrossMedia", $"FeatureCameraViewEnabled=>{_cameraView.FeatureCameraViewEnabled}", $"FotoCaptura=>{ShowCapturedPhoto}");
                    });
                }
                else if (_errorOnCameraNative)
                {
                    Task.Run(async () =>
                    {
                        await LoggerService.SendReport(_exceptionInCameraNative, "FinishRideTakePhoto",
                            "ErrorOnCameraNative", $"FeatureCameraViewEnabled=>{_cameraView.FeatureCameraViewEnabled}", $"FotoCaptura=>{ShowCapturedPhoto}");
                    });
                }
                else
                {
                    LoggerService.TraceAndDebug($"Total time {_stopWatchToTimeTotal.Elapsed.ToString()}");
                    _TimeDataAtTakePhoto.Data.Add("Total time", _stopWatchToTimeTotal.Elapsed.ToString());

                    Task.Run(async () =>
                    {
                        await LoggerService.SendReport(_TimeDataAtTakePhoto, "TimeDataProcessTakePhoto");
                    });
                }
            }
        }
        /// <summary>
        /// Releases the wait in InitializeAsync once the native camera has opened.
        /// </summary>
        private void HandleOnOpenedCamera()
        {
            LoggerService.TraceAndDebug($"*******(Forms) {nameof(HandleOnOpenedCamera)} {nameof(FinishRideTakePhotoViewModel)} {DateTime.Now:HH:mm:ss.fff}");

            FinishRideTakePhotoView.mre.Set();

            LoggerService.TraceAndDebug($"*******(Forms) Aviso termino proceso OpeningCamera {DateTime.Now:HH:mm:ss.fff}");
        }
        /// <summary>
        /// Any camera error marks the view as having failed to open, but only an opening error
        /// releases the InitializeAsync wait. That wait then sees the flag and falls back to the
        /// plugin.
        /// </summary>
        private void HandleOnErrorCamera(bool IsOpeningCamera)
        {
            LoggerService.TraceAndDebug($"*******(Forms) {nameof(HandleOnErrorCamera)} {nameof(FinishRideTakePhotoViewModel)} {DateTime.Now:HH:mm:ss.fff}");
            _cameraView.HappenedErrorOpeningCamera = true;

            //Si el error es en la apertura de la camara
            if (IsOpeningCamera)
            {
                FinishRideTakePhotoView.mre.Set();
                LoggerService.TraceAndDebug($"*******(Forms) Aviso termino proceso OpeningCamera {DateTime.Now:HH:mm:ss.fff}");
            }

        }
        /// <summary>
        /// Common end point for both paths. Null bytes mean there is no photo: a null fileName,
        /// which only the native camera sends, is shown as low memory, and anything else as low
        /// storage. The failure is charged to whichever path _intentCrossMedia says ran. With
        /// bytes, the screen switches to its finish state and the photo is stored as Base64 for the
        /// server.
        /// </summary>
        private void HandleOnFinishCapturePhoto(string fileName, byte[] imageAsBytes)
        {
            LoggerService.TraceAndDebug($"*******(Forms) {nameof(HandleOnFinishCapturePhoto)} {nameof(FinishRideTakePhotoViewModel)} {DateTime.Now:HH:mm:ss.fff}");

            string textExceptiioin = string.Empty;

            if (imageAsBytes == null) //No hubo foto
            {
                StatusText = string.Empty;
                LoggerService.TraceAndDebug($"*******(Forms) No hubo foto");

                if (fileName == null)
                {
                    //Si file null es que es el CameraViewNativo el que esta enviando tira error por tema de memoria
                    DialogService.ShowToast($"Poca memoria RAM disponible para continuar. Cierra algunas apps e intenta de nuevo.", 2500);
                    textExceptiioin = $"*******(Forms) Con poca MemoriaRAM";
                }
                else
                {
                    DialogService.ShowToast($"Espacio de almacenamiento insuficiente para tomar foto. Libera un poquito e intenta de nuevo.", 2500);
                    textExceptiioin = $"*******(Forms) Espacio insuficiente, Solo debe ocurrir con el CrossMedia";
                }

                LoggerService.TraceAndDebug(textExceptiioin, new LoggerData { Level = "error", Type = "manual", CustomData = new System.Collections.Generic.List<string> { $"FeatureCameraViewEnabled=>{_cameraView.FeatureCameraViewEnabled}", $"ErrorOnCameraNative=>{_errorOnCameraNative}" } });

                if (_intentCrossMedia)
                {
                    _errorOnCrossMedida = true;
                    _exceptionInCrossMedia = new Exception(textExceptiioin);
                }
                else
                {
                    _errorOnCameraNative = true;
                    _exceptionInCameraNative = new Exception(textExceptiioin);
                }

            }
            else
            {
                StatusText = "Preparando imagen...";
                ShowButtonTakePhoto = false;
                ShowButtonFinishRide = true;
                ShowDestination = true;

                _rideViewModel.ImageAtFinishRide_B64 = Convert.ToBase64String(imageAsBytes);

                if (_intentCrossMedia)
                    textExceptiioin = "con CrossMedia";
                else
                    textExceptiioin = "con CameraView";

                // FromStream calls the factory on each load, so every load reads a fresh stream
                // over the same byte array.
                CapturedPhoto = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
                ShowCapturedPhoto = true;

                LoggerService.TraceAndDebug($"*******(Forms) Foto tomada {textExceptiioin} {DateTime.Now:HH:mm:ss.fff}");
                _TimeDataAtTakePhoto.Data.Add($"(Forms) Foto tomada {textExceptiioin}", $"{DateTime.Now:HH:mm:ss.fff}");
            }

            _stopWatchToTimeTotal.Stop();

            // The plugin path reports from its own finally block, so only the native path reports
            // here.
            if (!_intentCrossMedia)
                SendErrorReport();

            TaskNotifier.IsRunning = false;
        }
        private void HandleOnFinishCapturedPhotoInEmulatorDebugIOS()
        {
            ShowButtonTakePhoto = false;
            ShowButtonFinishRide = true;
            ShowDestination = true;
            LoggerService.TraceAndDebug($"*******(Forms) Foto tomada saltando camera por iOS en Emulador {DateTime.Now:HH:mm:ss.fff}");

        }
        /// <summary>
        /// Example on Android: the first failure leaves the count at 1, so only the overlay and
        /// status are cleared and the user can shoot again. The second failure makes it 2 and opens
        /// the plugin camera. On iOS, IsIOS forces the fallback on the first failure. The single |
        /// evaluates both operands.
        /// </summary>
        private async void HandleOnErrorCapturePhoto(bool IsIOS = false)
        {
            LoggerService.TraceAndDebug($"*******(Forms) {nameof(HandleOnErrorCapturePhoto)} {nameof(FinishRideTakePhotoViewModel)}");
            countErrorsCapturePhoto++;
            LoggerService.TraceAndDebug($"*******(Forms) Error al tomar la foto, count=> {countErrorsCapturePhoto}, IsIOS=> {IsIOS}");

            if (countErrorsCapturePhoto > 1 | IsIOS)
            {
                _errorOnCameraNative = true;
                _exceptionInCameraNative = new Exception($"Fail capture image");
                LoggerService.TraceAndDebug($"*******(Forms) Abriendo CrossMedia por error al tomar la foto");
                await CrossMediaTakePhoto();
            }

            TaskNotifier.IsRunning = false;
            StatusText = string.Empty;
        }

        /// <summary>
        /// Ignored once the plugin path has started. Otherwise a preview error shows a toast, marks
        /// the native path as failed and switches to the plugin immediately.
        /// </summary>
        private async void HandleOnErrorPreviewCamera()
        {
            if (_intentCrossMedia)
                return;

            DialogService.ShowToast($"Ocurrió un error, inténtelo nuevamente", 2500);
            LoggerService.TraceAndDebug($"*******(Forms) {nameof(HandleOnErrorPreviewCamera)} {nameof(FinishRideTakePhotoViewModel)}");

            _errorOnCameraNative = true;
            _exceptionInCameraNative = new Exception($"Fail capture preview");
            await CrossMediaTakePhoto();

            TaskNotifier.IsRunning = false;
            StatusText = string.Empty;
        }
        #endregion

        #region Eventos
        /// <summary>
        /// Raised by ExecuteCloseAsync just before the modal is popped.
        /// </summary>
        public delegate void OnCloseViewDelegate();
        public event OnCloseViewDelegate OnCloseView;
        #endregion

        /// <summary>
        /// Handler for the ride view model's finish event. Because it is async void, the code
        /// raising the event does not wait for the close to finish.
        /// </summary>
        private async void CloseAfterFinishRideOnServer()
        {
            await ExecuteCloseAsync();
        }
    }
}
