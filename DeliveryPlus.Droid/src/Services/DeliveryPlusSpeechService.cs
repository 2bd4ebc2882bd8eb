/*
 * Wraps the Android SpeechRecognizer as one shared service that keeps listening until it is told
 * to stop. Current creates the single instance lazily, and its constructor builds the recognizer
 * intent. The static Initialize then creates the recognizer and audio manager and starts any
 * listen that was requested before they existed. The instance is its own recognition listener:
 * final results go out through SpeechReceived and recognition restarts at once, errors restart or
 * rebuild the recognizer, and a two-second countdown restarts recognition when a new session is
 * slow to become ready. Status changes raise PropertyChanged, and StopListening ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.OS;
using Android.Speech;
using System.Threading.Tasks;
using Java.Util;
using Android.Media;
using System.Threading;

namespace DeliveryPlus.Droid.Services
{
    class DeliveryPlusSpeechService : Java.Lang.Object, IRecognitionListener, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Watchdog countdown that raises TimerFinished once, when the whole span passes without
        /// Cancel; the per-interval ticks are ignored. Calling Start after Cancel runs the full
        /// span again, so one instance is reused for every restart.
        /// </summary>
        public class ResetRecognizerTimer : CountDownTimer
        {
            public event EventHandler TimerFinished;
            public ResetRecognizerTimer(long msInFuture, long msCountDownInterval) : base(msInFuture, msCountDownInterval)
            { }

            public override void OnFinish()
            {
                this.TimerFinished?.Invoke(this, new EventArgs());
            }

            public override void OnTick(long millisUntilFinished)
            {
            }
        }

        /// <summary>
        /// True while continuous listening is wanted; OnError and OnResults restart recognition
        /// only while it holds. Only StartListening and StopListening change it, and
        /// PropertyChanged fires only on a real change.
        /// </summary>
        public bool Listening
        {
            get { return _listening; }
            private set
            {
                if (_listening != value)
                {
                    _listening = value;
                    OnPropertyChanged("Listening");
                }
            }
        }

        /// <summary>
        /// Stays NoMicrophone if the constructor throws before it sets the starting status.
        /// </summary>
        DeliveryPlus.Core.Services.ListenStatus _currentListenStatus = DeliveryPlus.Core.Services.ListenStatus.NoMicrophone;

        public DeliveryPlus.Core.Services.ListenStatus CurrentListenStatus
        {
            get { return _currentListenStatus; }
            private set
            {
                if (_currentListenStatus != value)
                {
                    _currentListenStatus = value;
                    OnPropertyChanged("CurrentListenStatus");
                    // The options menu is re-created only when the application context is itself
                    // an Activity.
                    if (Android.App.Application.Context is Android.App.Activity)
                    {
                        (Android.App.Application.Context as Android.App.Activity).InvalidateOptionsMenu();
                    }
                }
            }
        }

        /// <summary>
        /// Pending-start flag. Listen sets it when it cannot start right away, and the next
        /// Initialize clears it and calls Listen once.
        /// </summary>
        bool StartListener { get; set; }

        /// <summary>
        /// Private, so Current is the only way to get an instance. The intent asks for free-form
        /// recognition in the default locale and at most 3 alternatives, and it treats 1500 ms of
        /// silence as the end of input. Any exception is only written to the console and leaves the
        /// later assignments undone.
        /// </summary>
        private DeliveryPlusSpeechService()
        {
            try
            {
                _voiceIntent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
                _voiceIntent.PutExtra(RecognizerIntent.ExtraLanguageModel, "free_form");
                _voiceIntent.PutExtra(RecognizerIntent.ExtraSpeechInputCompleteSilenceLengthMillis, 1500);
                _voiceIntent.PutExtra(RecognizerIntent.ExtraSpeechInputPossiblyCompleteSilenceLengthMillis, 1500);
                _voiceIntent.PutExtra(RecognizerIntent.ExtraCallingPackage, Android.App.Application.Context.PackageName);
                _voiceIntent.PutExtra(RecognizerIntent.ExtraLanguageModel, "free_form");
                _voiceIntent.PutExtra(RecognizerIntent.ExtraMaxResults, 3);
                _voiceIntent.PutExtra(RecognizerIntent.ExtraLanguage, Java.Util.Locale.Default);
                // MicrophoneAvailable always returns true, so the starting status is always
                // NotListening here.
                if (MicrophoneAvailable)
                {
                    CurrentListenStatus = Core.Services.ListenStatus.NotListening;
                }
                else
                {
                    CurrentListenStatus = Core.Services.ListenStatus.NoMicrophone;
                }
                StartListener = false;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Exception creating speech service.");
                System.Console.WriteLine(ex.Message);
            }
        }

        bool _listening = false;

        ResetRecognizerTimer _timer = default(ResetRecognizerTimer);

        AudioManager _audioManager;

        Intent _voiceIntent;
        public Intent VoiceIntent
        {
            get { return _voiceIntent; }
        }

        SpeechRecognizer _speechRecognizer = null;

        /// <summary>
        /// True once the constructor has built the intent; it does not check that a recognizer
        /// exists or that Initialize has run.
        /// </summary>
        public bool CanRecognize
        {
            get
            {
                return this.VoiceIntent != null;
            }
        }

        public bool MicrophoneAvailable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Must run before listening can start. It creates the recognizer and audio manager only
        /// when they are missing, so repeated calls are cheap, and OnError relies on it to rebuild
        /// a destroyed recognizer. An earlier Listen is replayed here once both the recognizer and
        /// the intent exist.
        /// </summary>
        public static void Initialize()
        {
            if (Current._speechRecognizer == null)
            {
                Current._speechRecognizer = SpeechRecognizer.CreateSpeechRecognizer(Android.App.Application.Context);
                Current._speechRecognizer.SetRecognitionListener(Current);
            }
            if (Current._audioManager == null)
            {
                Current._audioManager = (AudioManager)Android.App.Application.Context.GetSystemService(Context.AudioService);
            }
            if (Current.StartListener)
            {
                if (Current._speechRecognizer != null && Current._voiceIntent != null)
                {
                    Current.StartListener = false;
                    Current.Listen();
                }
            }
        }


        /// <summary>
        /// Requires a non-null recognizer. The status becomes Listening before the recognizer
        /// starts, and the flag is set after. Listen passes false; the automatic restarts pass true
        /// to mute the music stream, which happens only on Jelly Bean or later and only when the
        /// audio manager exists.
        /// </summary>
        void StartListening(bool bMuteSound)
        {
            if (bMuteSound)
            {
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.JellyBean)
                {
                    if (_audioManager != null)
                    {
                        _audioManager.AdjustStreamVolume(Stream.Music, Adjust.Mute, 0);
                    }
                }
            }
            CurrentListenStatus = Core.Services.ListenStatus.Listening;
            _speechRecognizer.StartListening(_voiceIntent);
            Listening = true;
        }


        /// <summary>
        /// Starts at once only when not already listening and both the recognizer and the intent
        /// exist. Otherwise it sets the pending flag: a call made before Initialize is started by
        /// Initialize, and a call made while already listening leaves the flag set for a later
        /// Initialize.
        /// </summary>
        public void Listen()
        {
            if (!Listening)
            {
                if (_speechRecognizer != null && _voiceIntent != null)
                {
                    StartListening(false);
                    return;
                }
            }
            StartListener = true;

        }

        /// <summary>
        /// The timer is cancelled first so its finish handler cannot restart the recognizer after
        /// the stop. The music stream that the automatic restarts muted is unmuted.
        /// </summary>
        public void StopListening()
        {
            if (_timer != null)
            {
                _timer.Cancel();
            }
            if (_speechRecognizer != null)
            {
                _speechRecognizer.StopListening();
                _speechRecognizer.Cancel();
            }
            if (_audioManager != null)
            {
                _audioManager.AdjustStreamVolume(Stream.Music, Adjust.Unmute, 0);
            }
            // Clearing this flag is what makes pending restarts in OnError and OnResults give up.
            Listening = false;
            CurrentListenStatus = Core.Services.ListenStatus.NotListening;
        }

        #region IRecognitionListener


        /// <summary>
        /// The setter ignores repeated values, so these callbacks raise PropertyChanged only when
        /// the status was different before, such as Timeout after an error.
        /// </summary>
        public void OnBeginningOfSpeech()
        {
            CurrentListenStatus = Core.Services.ListenStatus.Listening;
        }

        public void OnBufferReceived(byte[] buffer)
        {
        }

        public void OnEndOfSpeech()
        {
            CurrentListenStatus = Core.Services.ListenStatus.Listening;
        }

        /// <summary>
        /// Runs only while Listening. Timeouts and no-match errors restart the same recognizer;
        /// audio, network, server and busy errors also destroy and recreate it through Initialize.
        /// Client and unknown errors stop listening, so a later Listen starts it again.
        /// </summary>
        public async void OnError([GeneratedEnum] SpeechRecognizerError error)
        {
            bool restartListener = false;
            bool forceDispose = false;
            // The watchdog is stopped first, so it cannot restart the recognizer while this error
            // is being handled.
            if (_timer != null)
            {
                _timer.Cancel();
            }
            System.Console.WriteLine("Speech Error " + error.ToString());
            // Errors that arrive after StopListening are only logged.
            if (Listening)
            {
                switch (error)
                {
                    case SpeechRecognizerError.SpeechTimeout:
                        CurrentListenStatus = Core.Services.ListenStatus.Timeout;
                        restartListener = true;
                        break;
                    case SpeechRecognizerError.NoMatch:
                        restartListener = true;
                        CurrentListenStatus = Core.Services.ListenStatus.Unknown;
                        break;
                    case SpeechRecognizerError.Audio:
                        CurrentListenStatus = Core.Services.ListenStatus.AudioBad;
                        restartListener = true;
                        forceDispose = true;
                        break;
                    case SpeechRecognizerError.NetworkTimeout:
                    case SpeechRecognizerError.Network:
                    case SpeechRecognizerError.Server:
                    case SpeechRecognizerError.RecognizerBusy:
                        CurrentListenStatus = Core.Services.ListenStatus.Unknown;
                        restartListener = true;
                        forceDispose = true;
                        break;
                    case SpeechRecognizerError.Client:
                    default:
                        StopListening();
                        break;
                }
                // The failed session is stopped and cancelled before any destroy or restart.
                if (restartListener || forceDispose)
                {
                    _speechRecognizer.StopListening();
                    _speechRecognizer.Cancel();
                }
                if (forceDispose)
                {
                    // Destroying the recognizer and clearing the field lets Initialize build a new
                    // one with this instance as its listener; Initialize also replays a pending
                    // Listen.
                    _speechRecognizer.Destroy();
                    _speechRecognizer.Dispose();
                    _speechRecognizer = null;

                    await Task.Delay(100);
                    Initialize();
                }
                if (restartListener)
                {
                    // Example: on SpeechTimeout the status becomes Timeout. After a 100 ms await
                    // and a further 100 ms blocking sleep on the current thread, recognition
                    // restarts muted and the two-second watchdog starts.
                    await Task.Delay(100);
                    System.Console.WriteLine("Restart Listener");
                    System.Threading.Thread.Sleep(100);
                    // A StopListening during the delays wins over the restart.
                    if (!Listening)
                    {
                        return;
                    }
                    StartListening(true);
                    // The timer is built only once, so whichever of this handler or OnResults
                    // creates it first decides what its finish does. This version restarts through
                    // StartListening with muting, while the OnResults version calls the recognizer
                    // directly. After Dispose clears the timer, a new one can be built.
                    if (_timer == null)
                    {
                        _timer = new ResetRecognizerTimer(2000, 500);
                        _timer.TimerFinished += (s, e) =>
                        {
                            _speechRecognizer.Cancel();
                            StartListening(true);
                        };
                    }
                    _timer.Start();
                }
            }
        }

        public void OnEvent(int eventType, Bundle @params)
        {
        }

        /// <summary>
        /// Raises HypothesisGenerated with a new list, and only when at least one match is present;
        /// an empty or missing list is dropped.
        /// </summary>
        public void OnPartialResults(Bundle partialResults)
        {
            Console.WriteLine("OnPartialResults");
            IList<string> matches = partialResults.GetStringArrayList(SpeechRecognizer.ResultsRecognition);
            if (matches != null)
            {
                if (matches.Count > 0)
                {
                    HypothesisGenerated?.Invoke(this, matches.ToList());
                }
            }
        }


        /// <summary>
        /// A new session is ready, so the watchdog armed after the previous result or error is no
        /// longer needed.
        /// </summary>
        public void OnReadyForSpeech(Bundle @params)
        {
            if (_timer != null)
            {
                _timer.Cancel();
            }
            Console.WriteLine("OnReadyForSpeech");
            CurrentListenStatus = Core.Services.ListenStatus.Listening;
        }

        /// <summary>
        /// Cancels the watchdog, hands the matches to SpeechReceived and, while listening, starts
        /// the next session with the same intent. This restart goes straight to the recognizer, so
        /// neither the status nor the muting changes here.
        /// </summary>
        public void OnResults(Bundle results)
        {
            if (_timer != null)
            {
                _timer.Cancel();
            }
            Console.WriteLine("OnResults");
            IList<string> matches = results.GetStringArrayList(SpeechRecognizer.ResultsRecognition);
            if (matches != null)
            {
                if (matches.Count > 0)
                {
                    SpeechReceived?.Invoke(this, matches.ToList());
                }
            }
            if (Listening)
            {
                _speechRecognizer.StartListening(_voiceIntent);
            }
            // The watchdog restarts recognition if the next session does not signal ready within
            // two seconds. It is started only while listening, so results that arrive after a
            // stop restart nothing.
            if (_timer == null)
            {
                _timer = new ResetRecognizerTimer(2000, 500);
                _timer.TimerFinished += (s, e) =>
                {
                    _speechRecognizer.Cancel();
                    _speechRecognizer.StartListening(_voiceIntent);
                };
            }
            if (Listening)
            {
                _timer.Start();
            }
        }

        public void OnRmsChanged(float rmsdB)
        {

        }


        /// <summary>
        /// The timer is cancelled and dropped after the base dispose, so its finish cannot fire
        /// afterwards, and a later OnError or OnResults builds a new one.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                if (_timer != null)
                {
                    _timer.Cancel();
                    _timer = null;
                }
            }
        }

        #endregion



        /// <summary>
        /// HypothesisGenerated carries partial results and SpeechReceived carries final results.
        /// </summary>
        public event DeliveryPlus.Core.Services.SpeechReceivedDelegate HypothesisGenerated;
        public event DeliveryPlus.Core.Services.SpeechReceivedDelegate SpeechReceived;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// With default settings, Lazy runs the private constructor only once, even when several
        /// threads read Current for the first time together.
        /// </summary>
        static readonly Lazy<DeliveryPlusSpeechService> lazy = new Lazy<DeliveryPlusSpeechService>(() => { return new DeliveryPlusSpeechService(); });
        public static DeliveryPlusSpeechService Current
        {
            get { return lazy.Value; }
        }
    }
}
