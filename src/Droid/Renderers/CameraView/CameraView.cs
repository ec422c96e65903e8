using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Hardware.Camera2;
using Android.Hardware.Camera2.Params;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Zalraria.Droid.Listeners;
using Zalraria.Services.ImageCompressor;
using Zalraria.Services.Logger;
using Zalraria.ViewModels.Base;
using Java.Lang;
using Exception = System.Exception;
using Math = System.Math;
using Size = Android.Util.Size;
using Thread = System.Threading.Thread;

namespace Zalraria.Droid.Renderers.CameraView {
	/// <summary>
	/// <see cref="TextureView"/> layout container containing a camera view
	/// </summary>
	public class CameraView : FrameLayout, TextureView.ISurfaceTextureListener {
		/// <summary>
		///  Constante que representa el estado sin actividad
		/// </summary>
		public const int STATE_WITHOUT_ACTIVITY = -1;
		/// <summary>
		/// Constante que representa el estado del preview
		/// </summary>
		public const int STATE_PREVIEW = 0;
		/// <summary>
		/// Constante que representa el estado esperando que el foco este completo
		/// </summary>
		public const int STATE_WAITING_LOCK = 1;
		/// <summary>
		/// Constante que representa el estado esperando precaptura
		/// </summary>
		public const int STATE_WAITING_PRECAPTURE = 2;
		/// <summary>
		/// Constante que representa el estado esperando que NO se preaptura
		/// </summary>
		public const int STATE_WAITING_NON_PRECAPTURE = 3;
		/// <summary>
		/// Constante que representa el estado en el cual ya se tomó la foto
		/// </summary>
		public const int STATE_PICTURE_TAKEN = 4;

		private readonly Context _context;
		private IWindowManager _windowManager;
		private ILoggerService _loggerService;

		private HandlerThread _backgroundThread;
		private Handler _backgroundHandler;
		private string _cameraId;

		private CameraStateListener _cameraStateListener;
		private CapturePreviewListener _capturePreviewListener;
		public System.Threading.Semaphore CameraOpenCloseLock = new System.Threading.Semaphore(1, 1);

		// Sesion utilizada para el preview y la captura de la foto
		private CameraCaptureSession _previewSession;
		private CaptureRequest.Builder _previewBuilder;
		private CaptureRequest.Builder _captureBuilder;
		private CaptureRequest _previewRequest;

		public int State = STATE_WITHOUT_ACTIVITY;

		private CameraOrientationListener _orientationListener;
		private int _displayPreviewOrientation; //Valores 0=>90 | 1=>0   | 3=>180
		private int _layoutCameraOrientation;   //Valores 0=>90 | 1=>0   | 3=>180 | _layoutCameraOrientation = _displayPreviewOrientation

		private TextureView _cameraTexture;
		private Surface _surfaceCameraPreview;
		private Size _previewSize;
		private Size _idealPhotoSize = new Size(480, 640);

		private CameraManager _manager;                 //Manager for the camera.
		private bool _flashSupported;                   //Returns True or False depending on the availability of a flash
		private Size[] _supportedJpegSizes;             //Sizes supported by the jpeg format
		private ImageReader _imageReader;               //this is provides the output target for the still capture.
		private byte[] _imageBytes;                     //image bytes from camera capture

		public OnOpenedCameraDelegate OnOpenedCamera;
		public OnErrorCameraDelegate OnErrorCamera;
		public OnCapturePhotoDelegate OnFinishCapturePhoto;
		public OnErrorCapturePhotoDelegate OnErrorCapturePhoto;
		public OnErrorPreviewCameraDelegate OnErrorPreviewCamera;
		public bool ErrorIsOpeningCamera;
		public CameraDevice CameraDevice;
		public IDictionary TimeDataTakingPhoto;
		int countPreviewErrors = 0;

		public bool IsOpeningCamera { get; set; }
		public bool OpenCamera { get; set; }


		public CameraView(Context context) : base(context) {
			_loggerService = Locator.Instance.Resolve<ILoggerService>();
			_loggerService.TraceAndDebug("<<<<<<<<<(Android) Creator CameraView");

			_context = context;
			var inflater = LayoutInflater.FromContext(context);

			if (inflater == null) {
				return;
			}

			_windowManager = Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
			_orientationListener = new CameraOrientationListener(context);
			
			View view = inflater.Inflate(Zalraria.Droid.Resource.Layout.CameraLayout, this);
			_cameraTexture = view.FindViewById<TextureView>(Zalraria.Droid.Resource.Id.CameraTexture);
			_cameraTexture.SurfaceTextureListener = this;

			_cameraStateListener = new CameraStateListener {
				CameraView = this,
				LoggerService = _loggerService
			};

			_capturePreviewListener = new CapturePreviewListener(this, _loggerService);
		}

		public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height) {
			_loggerService.TraceAndDebug("<<<<<<<<<(Android) OnSurfaceTextureAvailable CameraView");
			// Skips opening when an earlier open failed or a photo was already taken, so a surface
			// coming back after capture does not restart the preview.
			if (!ErrorIsOpeningCamera & State != STATE_PICTURE_TAKEN) {
				StartBackgroundThread();
				OpeningCamera(width, height);
			}
		}

		public bool OnSurfaceTextureDestroyed(SurfaceTexture surface) {
			_loggerService.TraceAndDebug("<<<<<<<<<(Android) OnSurfaceTextureDestroyed CameraView");
			try {
				StopCamera();
			} catch (Exception exception) {
				Task.Run(async () => {
					await _loggerService.SendReport(exception, new[] { "FinishRideTakePhoto", "OnSurfaceTextureDestroyed" });
				});
			}

			// Returning true tells the TextureView that this listener released the surface, so
			// nothing more is rendered into it.
			return true;
		}

		public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height) { }

		public void OnSurfaceTextureUpdated(SurfaceTexture surface) { }

		/// <summary>
		/// Configure the hardware camera parameters
		/// </summary>
		/// <param name="width">The width of <see cref="TextureView"/></param>
		/// <param name="height">The height of <see cref="TextureView"/></param>
		private void SetUpCameraOutputs(int width, int height) {
			bool IsRearCamera(CameraCharacteristics cameraCharacteristics) {
				var lensFacing = (Integer) cameraCharacteristics.Get(CameraCharacteristics.LensFacing);
				return lensFacing != null && lensFacing == Integer.ValueOf((int) LensFacing.Back);
			}

			_loggerService.TraceAndDebug("<<<<<<<<<(Android) SetUpCameraOutputs CameraView");

			_manager = (CameraManager) _context.GetSystemService(Context.CameraService);

			string[] cameraIdList = _manager.GetCameraIdList();
			// Defaults to the first listed camera. It is replaced only if a later camera reports a
			// back-facing lens, so a device with no rear camera still opens camera 0.
			_cameraId = cameraIdList[0];

			//Obtener un tamaño optimo tomando la maxima resolucion de la foto y las dimenciones con la layout que colocamos en el xml
			CameraCharacteristics characteristics = _manager.GetCameraCharacteristics(_cameraId);

			if (!IsRearCamera(characteristics)) {
				_loggerService.TraceAndDebug("<<<<<<<<<(Android) Buscando Camara trasera");

				//Buscar en otras cámaras si no es rear para con prioridad hacer que la cámara esté orientada al mundo
				for (var i = 1; i < cameraIdList.Length; i++) {
					CameraCharacteristics cameraCharacteristics = _manager.GetCameraCharacteristics(cameraIdList[i]);

					if (!IsRearCamera(cameraCharacteristics))
						continue;

					_cameraId = cameraIdList[i];
					characteristics = cameraCharacteristics;

					_loggerService.TraceAndDebug("<<<<<<<<<(Android) Camara trasera encontrada");
					break;
				}
			}

			var map = (StreamConfigurationMap) characteristics.Get(CameraCharacteristics.ScalerStreamConfigurationMap);
			// Supported JPEG sizes are read once per view and reused on later reopenings.
			if (_supportedJpegSizes == null && characteristics != null) {
				_loggerService.TraceAndDebug("<<<<<<<<<(Android) Checando que tamaño soporta para Jpeg");
				_supportedJpegSizes = ((StreamConfigurationMap) characteristics.Get(CameraCharacteristics.ScalerStreamConfigurationMap)).GetOutputSizes((int) ImageFormatType.Jpeg);
			}

			if (_supportedJpegSizes != null) {
				if (_supportedJpegSizes.Length > 0) {
					_loggerService.TraceAndDebug("<<<<<<<<<(Android) De los tamaños del Jpeg obteniendo el ideal");
					// Asks for a size near a 2560/1920 ≈ 1.33 ratio with height close to 1920. If
					// no JPEG sizes are known, the 480x640 default is kept.
					_idealPhotoSize = GetOptimalSize(_supportedJpegSizes, 1920, 2560);
					_loggerService.TraceAndDebug($"<<<<<<<<<(Android) Tamaño ideal de la foto: {_idealPhotoSize.ToString()}");
				}
			}

			//Creamos una instancia de ImageReader que nos permitirá poder tomar la imagen en el tamaño ideal
			_loggerService.TraceAndDebug("<<<<<<<<<(Android) Lector de la imagen");
			// maxImages is 1, so only one still image can be held at a time. The listener must
			// close each image before another capture can be delivered.
			_imageReader = ImageReader.NewInstance(_idealPhotoSize.Width, _idealPhotoSize.Height, ImageFormatType.Jpeg, 1);

			_loggerService.TraceAndDebug("<<<<<<<<<(Android) ImageAvailableListener creandose");
			var imageAvailableListener = new ImageAvailableListener {
				CameraView = this,
				LoggerService = _loggerService
			};

			imageAvailableListener.Photo += OnPictureTaken;
			// Image callbacks run on the background handler, so OnPictureTaken and the delegates
			// it raises run off the UI thread.
			_imageReader.SetOnImageAvailableListener(imageAvailableListener, _backgroundHandler);

			//Encontrar si el flash está disponible
			var available = (Java.Lang.Boolean) characteristics.Get(CameraCharacteristics.FlashInfoAvailable);
			if (available == null) {
				_flashSupported = false;
			} else {
				_flashSupported = (bool) available;
			}

			_loggerService.TraceAndDebug($"<<<<<<<<<(Android) Tiene Flash: {_flashSupported}");

			//Obtener un tamaño ideal para el previw
			_loggerService.TraceAndDebug($"<<<<<<<<<(Android) Obteniendo tamaño ideal para el preview, width: {width}, Height: {height}");
			// Preview size comes from the sizes supported for SurfaceTexture output, matched
			// against the texture's on-screen dimensions.
			_previewSize = GetOptimalSize(map.GetOutputSizes(Class.FromType(typeof(SurfaceTexture))), width, height);

			_loggerService.TraceAndDebug($"<<<<<<<<<(Android) Tamaño ideal para el preview, _previewSize: {_previewSize.ToString()}");
		}

		/// <summary>
		/// Heuristic to obtain a closer tole proportions of two Discrete with discount to the discrepancy of .1 
		/// </summary>
		/// <param name="sizes">Collection of Discrete to be compared with(h and w)</param>
		/// <param name="w">Width</param>
		/// <param name="h">Height</param>
		/// <returns></returns>
		Size GetOptimalSize(IList<Size> sizes, int h, int w) {
			var discrepancy = .1;
			// Width over height of the requested box; note callers pass (width, height) into
			// parameters named (h, w), so the preview call with a 1080x1920 texture gives ratio
			// 1920/1080 ≈ 1.78 and targetHeight 1080.
			double ratio = (double)w / h;
			if (sizes == null) return null;

			Size result = null;
			var minDiff = double.MaxValue;
			int targetHeight = h;

			// Widens the accepted ratio window by 0.1 per pass until some size matches, so a
			// non-empty list always ends with a result. An empty list never matches and loops
			// forever.
			while (result == null) {
				foreach (Size size in sizes) {
					double ratio2 = (double) size.Width / size.Height;
					if (Math.Abs(ratio2 - ratio) <= discrepancy) {
						// Among sizes within the ratio window, keeps the one whose height is
						// closest to targetHeight. minDiff is not reset between passes, but it
						// only drops once something matched, which ends the loop.
						if (Math.Abs(size.Height - targetHeight) < minDiff) {
							result = size;
							minDiff = Math.Abs(size.Height - targetHeight);
						}
					}
				}

				if (result == null) {
					discrepancy += .1f;
				}
			}

			return result;
		}

		/// <summary>
		/// Configure warning flash if available. Replace for configure to A.R.S while previewing and capturing frame
		/// </summary>
		/// <param name="requestBuilder">Latest configurations request for CountrCaptureSession</param>
		void SetAutoFlash(CaptureRequest.Builder requestBuilder) {
			if (_flashSupported) {
				_loggerService.TraceAndDebug("<<<<<<<<<(Android) Estableciendo el autoflash");

				requestBuilder.Set(CaptureRequest.ControlAeMode, (int) ControlAEMode.OnAutoFlash);
			}
		}

		/// <summary>
		/// Setting orientation
		/// </summary>
		/// <returns></returns>
		int GetCorrectCameraOrientation() {
			int degrees;

			// Maps the display rotation to the degrees added to the still image: natural portrait
			// gives 90, landscape left 0, landscape right 180. Any other rotation, including
			// upside down, gives 0.
			switch (_windowManager.DefaultDisplay.Rotation) {
				case SurfaceOrientation.Rotation0:
					degrees = 90;
					break;
				case SurfaceOrientation.Rotation90:
					degrees = 0;
					break;
				case SurfaceOrientation.Rotation270:
					degrees = 180;
					break;
				default:
					degrees = 0;
					break;
			}

			int result = degrees;

			_displayPreviewOrientation = degrees;
			_layoutCameraOrientation = result;

			return result;
		}

		/// <summary>
		/// Se inicia un subproceso dedicado en donde la camara se abrirá, ya que, debe abrirse en un proceso diferente al de la UI
		/// </summary>
		void StartBackgroundThread() {
			// Idempotent: a second start while the thread exists does nothing, because
			// OnSurfaceTextureAvailable and StartCamera can both call it.
			if (_backgroundThread != null || _backgroundHandler != null)
				return;

			_loggerService.TraceAndDebug("<<<<<<<<<(Android) StartBackgroundThread CameraView");
			_backgroundThread = new HandlerThread("CameraBackground");
			_backgroundThread.Start();
			_backgroundHandler = new Handler(_backgroundThread.Looper);
		}

		/// <summary>
		/// Se detiene el subproceso que gestiona y abre la camara
		/// </summary>
		void StopBackgroundThread() {
			if (_backgroundThread == null || _backgroundHandler == null)
				return;

			_loggerService.TraceAndDebug("<<<<<<<<<(Android) StopBackgroundThread CameraView");
			try {
				// QuitSafely lets already-queued camera callbacks finish before the looper stops.
				_backgroundThread.QuitSafely();
				_backgroundThread.Dispose();
				_backgroundThread = null;
				_backgroundHandler.Dispose();
				_backgroundHandler = null;
				_loggerService.TraceAndDebug($"<<<<<<<<<(Android) Terminado StopBackgroundThread CameraView, _backgroundHandler=>{(_backgroundHandler == null ? "null" : _backgroundHandler.ToString())}");
			} catch (InterruptedException ex) {
				_loggerService.TraceAndDebug("<<<<<<<<<(Android) Exception StopBackgroundThread", new LoggerData() {
					Level = "error",
					Type = "manual"
				});

				Task.Run(async () => {
					await _loggerService.SendReport(ex, new[] { "FinishRideTakePhoto", "StopBackgroundThread" });
				});
			}
		}

		/// <summary>
		/// Se configura con parametros la camara para mostrar frames en el TextureView
		/// </summary>
		public void OpeningCamera(int width, int height) {
			// Guards against a second open while one is in progress or the camera is open, and
			// against opening before the background handler exists.
			if (_context == null || IsOpeningCamera || OpenCamera || _backgroundHandler == null)
				return;

			_loggerService.TraceAndDebug("<<<<<<<<<(Android) Abriendo camara");
			try {
				//Bloquea el CameraOpenCloseLock dependiendo de un time out
				if (!CameraOpenCloseLock.WaitOne(1000))
					throw new TimeoutException("Time out waiting to lock camera opening.");

				IsOpeningCamera = true;
				SetUpCameraOutputs(width, height);
				_loggerService.TraceAndDebug("<<<<<<<<<(Android) Abriendo camara, el hardware");
				// OpenCamera is run on a pool thread and waited on, so the caller blocks until the
				// request is issued. Results still arrive through the state listener on the
				// background handler.
				Task task = Task.Factory.StartNew(() => _manager.OpenCamera(_cameraId, _cameraStateListener, _backgroundHandler));
				task.Wait();
				if (task.Exception != null)
					throw new Exception("Exception _manager.OpenCamera", task.Exception);
			} catch (Exception ex) {
				_loggerService.TraceAndDebug("<<<<<<<<<(Android) Exception OpeningCamera", new LoggerData() {
					Level = "error",
					Type = "manual",
					CustomData = new List<string> {
						$"message: {ex.Message}",
						$"stacktrace: {ex.StackTrace}"
					}
				});

				// IsOpeningCamera is only set once the lock is held.
				if (IsOpeningCamera)
					CameraOpenCloseLock.Release();

				// Passes whether opening was in progress, so subscribers can tell an open failure
				// apart from other errors. The flag is cleared afterwards.
				OnErrorInCamera(IsOpeningCamera);
				IsOpeningCamera = false;
			}
		}

		/// <summary>
		/// Cierra la camara de manera segura
		/// </summary>
		public void CloseCamera() {
			_loggerService.TraceAndDebug("<<<<<<<<<(Android) CloseCamera");
			try {
				//Bloquea el CameraOpenCloseLock
				CameraOpenCloseLock.WaitOne();
				_loggerService.TraceAndDebug($"<<<<<<(Android) State: {State}");
				// Repeating requests are stopped before the session is closed, and the session is
				// closed before the device.
				if (State == STATE_PREVIEW) {
					StopPreview();
				}

				if (_previewSession != null) {
					_loggerService.TraceAndDebug("<<<<<<<<<(Android) Cerrando _previewSession");
					_previewSession.Close();
					_previewSession.Dispose();
					_previewSession = null;
				}

				if (_imageReader != null) {
					_loggerService.TraceAndDebug("<<<<<<<<<(Android) Cerrando _imageReader");
					_imageReader.Close();
					_imageReader = null;
				}

				if (CameraDevice != null) {
					_loggerService.TraceAndDebug("<<<<<<<<<(Android) Cerrando CameraDevice");
					CameraDevice.Close();
					CameraDevice.Dispose();
					CameraDevice = null;
				}

				_captureBuilder = null;

				OpenCamera = false;
			} catch (Exception ex) {
				_loggerService.TraceAndDebug("<<<<<<<<<(Android) Excepcion mientras intentaba cerrar la camara", new LoggerData() {
					Level = "error",
					Type = "manual",
					CustomData = new List<string> { $"{ex.Message}", $"{ex.StackTrace}" }
				});
				// Any failure while closing is rethrown wrapped. The finally block still releases
				// the lock, which can exceed its maximum count of 1 if the lock was never
				// acquired.
				throw new Exception("Interrupted while trying to lock camera closing.", ex);
			} finally {
				//Libera el CameraOpenCloseLock
				CameraOpenCloseLock.Release();
			}
		}

		/// <summary>
		/// Comienza la apertura de la camara. Este método es usado para ser utilizado directamente desde el RideTakePhotoPage 
		/// </summary>
		public void StartCamera(bool IsOnResume = false) {
			// On resume after a photo was taken, the camera is not reopened.
			if (STATE_PICTURE_TAKEN == State & IsOnResume)
				return;

			// When the app screen is on, init the Camera and configure Textures
			_loggerService.TraceAndDebug("<<<<<<<<<(Android) StartCamera");
			StartBackgroundThread();
			if (_cameraTexture.IsAvailable) {
				_loggerService.TraceAndDebug("<<<<<<<<< (Android) TextureView.IsAvailable->true");
				OpeningCamera(_cameraTexture.Width, _cameraTexture.Height);
			} else {
				_loggerService.TraceAndDebug("<<<<<<<<< (Android) TextureView.IsAvailable->false");
				// When the SurfaceTexture is used, the size is configured.

				//Fix con ciclo de vida de Android cuando es presionado el botón HOME                            
				_cameraTexture.SurfaceTextureListener = this;
			}
		}

		/// <summary>
		/// Este método es usado para ser utilizado directamente desde el RideTakePhotoPage 
		/// </summary>
		public void StopCamera() {
			_loggerService.TraceAndDebug("<<<<<<<<<(Android) StopCamera");
			// The background thread is stopped from the closed callback rather than here, because
			// the device close is reported on that thread.
			_cameraStateListener.ExecuteActionOnClosed = StopBackgroundThread;
			CloseCamera();
		}

		public void OnErrorInCamera(bool IsOpeningCamera = true) {
			ErrorIsOpeningCamera = true;
			OnErrorCamera?.Invoke(IsOpeningCamera);
		}

		public void SettingPreview() {
			if (CameraDevice == null || !_cameraTexture.IsAvailable || _previewSize == null) {
				return;
			}

			_loggerService.TraceAndDebug("<<<<<<<<<(Android) SettingPreview");

			//Establecer el tamaño del buffer de la SurfaceTexture para nuestro tamaño de preview
			SurfaceTexture surfaceTexture = _cameraTexture.SurfaceTexture;
			// The buffer must match the chosen preview size, or the camera output is scaled or
			// rejected.
			surfaceTexture.SetDefaultBufferSize(_previewSize.Width, _previewSize.Height);
			_surfaceCameraPreview = new Surface(surfaceTexture);

			//Configurar la llamada a la CaptureSession. Creando el builder para el preview
			_previewBuilder = CameraDevice.CreateCaptureRequest(CameraTemplate.Preview);
			_previewBuilder.AddTarget(_surfaceCameraPreview);

			//Se crea la sesión para el preview y la captura de la imagen
			List<Surface> surfaces = new List<Surface>();
			surfaces.Add(_surfaceCameraPreview);
			// Both surfaces must be in the session, because a still capture can only target
			// surfaces the session was configured with.
			surfaces.Add(_imageReader.Surface);

			_loggerService.TraceAndDebug("<<<<<<<<<(Android) Se crea la session, para el preview y para captura la imagen");
			CameraDevice.CreateCaptureSession(surfaces,
				new CreateCaptureSessionStateListener() {
					OnConfigureFailedAction = (CameraCaptureSession session) => {
						// The failed session is still kept, so a later close can dispose of it.
						_previewSession = session;
						_loggerService.TraceAndDebug("<<<<<<<<<(Android) Fallo al crear la sesion para la camara");
						OnErrorInCamera();
					},
					OnConfiguredAction = (CameraCaptureSession session) => {
						_previewSession = session;
						StartPreview();
					}
				}, _backgroundHandler);
		}

		/// <summary>
		/// Configuarción del request que será usado con el preview de la camara
		///  Esto debe ser llamado solo cuando la camara ya está desplegada, cuando el <see cref="CameraDevice.StateCallback"/> ha disparado el evento OnOpened
		///  </summary>
		void StartPreview() {
			if (CameraDevice == null || _previewSession == null)
				return;

			_loggerService.TraceAndDebug("<<<<<<<<<(Android) StartPreview");

			try {
				//Auto focus debe ser continuo para el preview
				_previewBuilder.Set(CaptureRequest.ControlAfMode, (int) ControlAFMode.ContinuousPicture);

				//Se configura el autoflash, en el caso de que el flash de la camara esté habilitado de lo contrario esto no hará nada
				SetAutoFlash(_previewBuilder);

				//Finalmente comenzar la muestra del preview
				_previewRequest = _previewBuilder.Build();
				_previewSession.SetRepeatingRequest(_previewRequest, _capturePreviewListener, _backgroundHandler);

				// Marks the camera as open only after the repeating request is accepted, which
				// lets OpeningCamera run again after a close.
				State = STATE_PREVIEW;
				OpenCamera = true;
				IsOpeningCamera = false;
				OnOpenedCamera?.Invoke();
			} catch (Exception ex) {
				_loggerService.TraceAndDebug("<<<<<<<<<(Android) Exception StartPreview", new LoggerData() {
					Level = "error",
					Type = "manual",
					CustomData = new List<string> {
						$"message: {ex.Message}",
						$"stackTrace: {ex.StackTrace}"
					}
				});

				IsOpeningCamera = false;
				// A preview start failure is routed through the same path as a camera device
				// error.
				_cameraStateListener.OnError(CameraDevice, CameraError.CameraService);
			}
		}

		/// <summary>
		/// Se detiene la vista previa
		/// </summary>
		public void StopPreview(int newState = STATE_WITHOUT_ACTIVITY) {
			if (_previewSession == null || CameraDevice == null) {
				return;
			}
			var strTimeStop = DateTime.Now.ToString("HH:mm:ss.fff");
			_loggerService.TraceAndDebug($"<<<<<<<<<(Android) Deteniendo el preview {strTimeStop}");
			if (TimeDataTakingPhoto != null) TimeDataTakingPhoto["(Android) Deteniendo el preview"] = strTimeStop;

			_previewSession.StopRepeating();

			State = newState;
		}

		public void OnErrorInPreview() {
			++countPreviewErrors;
			// After more than 10 preview errors the camera is shut down. The counter is never
			// reset here, so the 10 errors do not have to be consecutive.
			if (countPreviewErrors > 10) {
				_loggerService.TraceAndDebug("<<<<<<<<<(Android) Error in Preview");
				_loggerService.TraceAndDebug("Mas de 10 errores seguidos en el preview", new LoggerData() {
					Level = "error",
					Type = "manual"
				});
				StopPreview();
				StopCamera();
				OnErrorPreviewCamera?.Invoke();
				return;
			}

			try {
				// When a focus or precapture sequence is pending, it is cancelled before
				// resending, so the retry does not re-trigger autofocus.
				if (State == STATE_WAITING_LOCK | State == STATE_WAITING_PRECAPTURE | State == STATE_WAITING_NON_PRECAPTURE)
					_previewBuilder.Set(CaptureRequest.ControlAfTrigger, (int) ControlAFTrigger.Cancel);

				// Sends a single capture only outside preview. The preview's repeating request is
				// left running.
				if (State != STATE_PREVIEW)
					_previewSession.Capture(_previewBuilder.Build(), _capturePreviewListener, _backgroundHandler);
			} catch (Exception ex) {
				_loggerService.TraceAndDebug("<<<<<<<<<(Android) Error al intentar reestablecer el preview", new LoggerData() {
					Level = "error",
					Type = "manual",
					CustomData = new List<string> {
						$"message: {ex.Message}",
						$"stacktrace: {ex.StackTrace}"
					}
				});
				OnErrorPreviewCamera?.Invoke();
			}
		}

		public void OnErrorInCapturePhoto() {
			// Preview is stopped only when a session was active and no picture has been taken yet.
			if ((State != STATE_WITHOUT_ACTIVITY) & (State != STATE_PICTURE_TAKEN))
				StopPreview();

			//OnCaptureNotCompleted, Cuando ocurre un error al Capturar la forzamos a ser del ondevice, no del ios
			OnErrorCapturePhoto?.Invoke(false);
		}

		/// <summary>
		/// Reserva el focus de la Camara. Cambiando el estado y llamando a <see cref="RunPrecaptureSequence"/> despues de que el problema con el Focus esté resuelto
		/// </summary>
		public void LockFocus() {
			if (_previewSession == null)
				return;

			var strTime = DateTime.Now.ToString("HH:mm:ss.fff");

			_loggerService.TraceAndDebug($"<<<<<<<<<(Android) LockFocus {strTime}");
			// TimeDataTakingPhoto must be set by the caller before a capture. It is accessed
			// without a null check here, in TakePicture and in OnPictureTaken.
			TimeDataTakingPhoto["(Android) LockFocus"] = strTime;

			try {
				// The trigger stays set on the preview builder, so it is included in every request
				// built from it until changed.
				_previewBuilder.Set(CaptureRequest.ControlAfTrigger, (int) ControlAFTrigger.Start);
				// The state is set before sending, so the preview listener sees STATE_WAITING_LOCK
				// when the result arrives.
				State = STATE_WAITING_LOCK;
				_loggerService.TraceAndDebug("<<<<<<<<<(Android) Capture desde el LockFocus");
				_previewSession.Capture(_previewBuilder.Build(), _capturePreviewListener, _backgroundHandler);
			} catch (Exception ex) {
				_loggerService.TraceAndDebug("<<<<<<<<<(Android) Exception LockFocus", new LoggerData() {
					Level = "error",
					Type = "manual",
					CustomData = new List<string> {
						$"message: {ex.Message}",
						$"stacktrace: {ex.StackTrace}"
					}
				});
				OnErrorInCapturePhoto();
			}
		}

		/// <summary>
		/// Configura <see cref="CaptureRequest.Builder"/> para capturar la imagen y despues que la captura del foco se ha completado, y llamar al método <see cref="CameraCaptureSession.CaptureCallback"/>
		/// invocando a <see cref="UnlockFocus"/>.
		/// </summary>
		public void TakePicture() {
			if (_context == null || CameraDevice == null || _previewSession == null) {
				return;
			}

			var startTime = DateTime.Now.ToString("HH:mm:ss.fff");
			_loggerService.TraceAndDebug($"<<<<<<<<<(Android) TakePicture {startTime}");
			TimeDataTakingPhoto["(Android) TakePicture"] = startTime;

			//Este callback es llamado cuando la imagen se ha tomado y se procesa y se guarda dentro de la carpeta que se se asigna, la photo
			try {
				// The builder is reused across captures. AddTarget runs again on each call, adding
				// the same surfaces again.
				if (_captureBuilder == null) {
					_captureBuilder = CameraDevice.CreateCaptureRequest(CameraTemplate.StillCapture);
				}

				_captureBuilder.AddTarget(_surfaceCameraPreview);
				_captureBuilder.AddTarget(_imageReader.Surface);
				
				//Focus de la captura
				_captureBuilder.Set(CaptureRequest.ControlAfMode, (int) ControlAFMode.ContinuousPicture);

				//Flash activado si es necesario
				SetAutoFlash(_captureBuilder);

				var strTime = DateTime.Now.ToString("HH:mm:ss.fff");
				_loggerService.TraceAndDebug($"<<<<<<<<<(Android) Iniciando la captura de la imagen {strTime}");

				_previewSession.Capture(_captureBuilder.Build(),
					new CaptureStillPictureListener {
						OnCaptureFailedAction = (CameraCaptureSession session, CaptureRequest request, CaptureFailure failure) => {
							_loggerService.TraceAndDebug($"<<<<<<<<<(Android) Fallo al crear la sesion para la captura de la imagen -> failure: {failure.Reason.ToString()}  {DateTime.Now.ToString("HH:mm:ss.fff")}");
							OnErrorInCapturePhoto();
						},
						OnCaptureCompletedAction = (CameraCaptureSession session) => {
							var dateSuccess = DateTime.Now.ToString("HH:mm:ss.fff");
							_loggerService.TraceAndDebug($"<<<<<<<<<(Android) Terminando la captura de la photo, OnCaptureCompletedAction {dateSuccess}");
							TimeDataTakingPhoto["(Android) Terminando la captura de la photo, OnCaptureCompletedAction"] = dateSuccess;

							UnlockFocus();
						}
					}, null);
			} catch (Exception ex) {
				_loggerService.TraceAndDebug($"<<<<<<<<<(Android) Exception TakePicture  {DateTime.Now.ToString("HH:mm:ss.fff")}", new LoggerData() {
					Level = "error",
					Type = "manual",
					CustomData = new List<string> {
						$"message: {ex.Message}",
						$"stacktrace: {ex.StackTrace}"
					}
				});
				OnErrorInCapturePhoto();
			}
		}

		/// <summary>
		/// Este callback es incocado por <see cref="ImageAvailableListener"/> cuando se procesa la imagen tomada, y tambien cuando el estado de la captura cambia a estado de cual sea el caso
		/// </summary>
		public void OnPictureTaken(object sender, byte[] data) {
			_loggerService.TraceAndDebug($"<<<<<<<<<(Android) OnPictureTaken, evento que procesa la imagen tomada {DateTime.Now.ToString("HH:mm:ss.fff")}");
			TimeDataTakingPhoto["(Android) OnPictureTaken, evento que procesa la imagen tomada"] = DateTime.Now.ToString("HH:mm:ss.fff");

			GetCorrectCameraOrientation();
			// Display rotation plus the last orientation remembered by the listener, wrapped to
			// 0..359. For example, 90 + 270 gives 0, so no rotation is done.
			int orientation = (_displayPreviewOrientation + _orientationListener.GetRememberOrientation()) % 360;

			if (orientation != 0) {
				try {
					_loggerService.TraceAndDebug($"<<<<<<<<<(Android) Volteando imagen {DateTime.Now.ToString("HH:mm:ss.fff")}");
					TimeDataTakingPhoto["(Android) Volteando imagen"] = DateTime.Now.ToString("HH:mm:ss.fff");

					var options = new BitmapFactory.Options {
						InSampleSize = Locator.Instance.Resolve<IImageCompressor>().GetScaleFactor(data)
					};
					var realImage = BitmapFactory.DecodeByteArray(data, 0, data.Length, options);
					var matrix = new Matrix();
					matrix.PostRotate(orientation);

					// The rotated copy replaces the decoded bitmap, and only the copy is recycled
					// after compressing.
					realImage = Bitmap.CreateBitmap(realImage, 0, 0, realImage.Width, realImage.Height, matrix, false);

					using (var stream = new MemoryStream()) {
						realImage.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
						realImage.Recycle();

						_imageBytes = stream.ToArray();
					}

					TimeDataTakingPhoto["(Android) Volteando imagen Terminado"] = DateTime.Now.ToString("HH:mm:ss.fff");
				} catch (Exception ex) {
					_loggerService.TraceAndDebug($"<<<<<<<<<(Android) Exception Volteando Imagen {DateTime.Now.ToString("HH:mm:ss.fff")}", new LoggerData() {
						Level = "error",
						Type = "manual",
						CustomData = new List<string> {
							$"message: {ex.Message}",
							$"stacktrace: {ex.StackTrace}"
						}
					});
					// If rotating fails, the unrotated bytes are still delivered so the caller
					// always gets an image.
					_imageBytes = data;
				}
			} else {
				_imageBytes = data;
			}

			OnFinishCapturePhoto?.Invoke(_imageBytes);
		}

		/// <summary>
		/// Inicializar la secuencia de precaptura
		/// Esta método establece en Precapture la imagen para tomar la foto, y espera el callback del estado del <see cref="StateMeteringAE"/>
		/// </summary>
		public void RunPrecaptureSequence() {
			if (_previewSession == null | _previewBuilder == null)
				return;

			try {
				_loggerService.TraceAndDebug("<<<<<<<<<(Android) RunPrecaptureSequence");
				// This is how to tell the camera to trigger.
				_previewBuilder.Set(CaptureRequest.ControlAePrecaptureTrigger, (int) ControlAEPrecaptureTrigger.Start);

				// Tell #mCaptureCallback to wait for the precapture sequence to be set.
				State = STATE_WAITING_PRECAPTURE;
				_previewSession.Capture(_previewBuilder.Build(), _capturePreviewListener, _backgroundHandler);
			} catch (Exception ex) {
				_loggerService.TraceAndDebug("<<<<<<<<<(Android) Exception RunPrecaptureSequence", new LoggerData() {
					Level = "error",
					Type = "manual",
					CustomData = new List<string> {
						$"message: {ex.Message}",
						$"stacktrace: {ex.StackTrace}"
					}
				});
				OnErrorInCapturePhoto();
			}
		}

		/// <summary>
		/// Desbloquea el Focus de la Camara. Esto es llamado en el token call <see cref="CameraCaptureSession.CaptureCallback"/> cuando el proceso de captura se completa
		/// </summary>
		public void UnlockFocus() {
			if (_previewSession == null || _previewBuilder == null) {
				return;
			}

			_loggerService.TraceAndDebug($"<<<<<<<<<(Android) UnlockFocus {DateTime.Now.ToString("HH:mm:ss.fff")}");
			// Only logs. No unlock request is sent to the session here.
			try {
				_loggerService.TraceAndDebug($"<<<<<<<<<(Android) Capture desde el UnlockFocus {DateTime.Now.ToString("HH:mm:ss.fff")}");
			} catch (Exception ex) {
				Task.Run(async () => {
					await _loggerService.SendReport(ex, new[] { "FinishRideTakePhoto", "UnlockFocus" });
				});
			}
		}

		public delegate void OnCapturePhotoDelegate(byte[] imageBytes);

		public delegate void OnErrorCameraDelegate(bool IsOpeningCamera);

		public delegate void OnErrorCapturePhotoDelegate(bool IsIOS = false);

		public delegate void OnErrorPreviewCameraDelegate();

		public delegate void OnOpenedCameraDelegate();
	}
}
