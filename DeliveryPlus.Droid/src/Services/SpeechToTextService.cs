/*
 * Adapts the shared DeliveryPlusSpeechService instance to the core speech interface. The
 * constructor subscribes to the shared service's hypothesis, speech and property-change events and
 * re-raises them through this object's own events. The properties, Listen and StopListening
 * forward straight to the same instance.
 */
using DeliveryPlus.Core.Services;
using System.Collections.Generic;

namespace DeliveryPlus.Droid.Services
{
    internal class SpeechToTextService : ISpeechToTextService
    {
        public SpeechToTextService()
        {
            DeliveryPlusSpeechService.Current.HypothesisGenerated += OnHypothesisGenerated;
            DeliveryPlusSpeechService.Current.SpeechReceived += OnSpeechReceived;
            DeliveryPlusSpeechService.Current.PropertyChanged += OnSpeechServicePropertyChanged;
        }


        private void OnSpeechServicePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Listen-status changes arrive only as a property-change notification, so this filters
            // on the property name and reads the new value back from the shared service.
            if (e.PropertyName == "CurrentListenStatus")
            {
                ListenStatusChanged?.Invoke(sender, DeliveryPlusSpeechService.Current.CurrentListenStatus);
            }
        }

        /// <summary>
        /// Removes the three handlers added in the constructor, so the shared instance stops
        /// calling into this object.
        /// </summary>
        ~SpeechToTextService()
        {
            DeliveryPlusSpeechService.Current.HypothesisGenerated -= OnHypothesisGenerated;
            DeliveryPlusSpeechService.Current.SpeechReceived -= OnSpeechReceived;
            DeliveryPlusSpeechService.Current.PropertyChanged -= OnSpeechServicePropertyChanged;
        }

        private void OnSpeechReceived(object sender, List<string> results)
        {
            // Re-raises with the original sender and result list. Nothing happens when no one has
            // subscribed.
            SpeechReceived?.Invoke(sender, results);
        }

        private void OnListenStatusChanged(object sender, ListenStatus result)
        {
            ListenStatusChanged?.Invoke(sender, result);
        }

        private void OnHypothesisGenerated(object sender, List<string> results)
        {
            HypothesisGenerated?.Invoke(sender, results);
        }

        public event SpeechReceivedDelegate HypothesisGenerated;

        public event ListenStatusChangedDelegate ListenStatusChanged;
        public event SpeechReceivedDelegate SpeechReceived;

        public bool CanRecognize
        {
            get
            {
                return DeliveryPlusSpeechService.Current.CanRecognize;
            }
        }

        public ListenStatus CurrentListenStatus
        {
            get
            {
                return DeliveryPlusSpeechService.Current.CurrentListenStatus;
            }
        }

        public bool MicrophoneAvailable
        {
            get
            {
                return DeliveryPlusSpeechService.Current.MicrophoneAvailable;
            }
        }

        /// <summary>
        /// Listening starts on the shared instance, and its results come back through the handlers
        /// wired in the constructor.
        /// </summary>
        public void Listen()
        {
            DeliveryPlusSpeechService.Current.Listen();
        }

        public void StopListening()
        {
            DeliveryPlusSpeechService.Current.StopListening();
        }
    }
}
