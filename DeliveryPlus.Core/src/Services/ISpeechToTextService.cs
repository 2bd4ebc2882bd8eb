/*
 * Contract for speech recognition: Listen starts a session, StopListening ends it, and the outcome
 * arrives through events. HypothesisGenerated and SpeechReceived share one delegate that carries
 * candidate strings, while ListenStatusChanged reports each ListenStatus change.
 */
using System.Collections.Generic;

namespace DeliveryPlus.Core.Services
{
    public enum ListenStatus
    {
        Listening,
        Idle,
        LanguageError,
        GrammarError,
        AudioBad,
        Canceled,
        Timeout,
        Unknown,
        NoMicrophone,
        AudioQualityFailure,
        NotListening
    }


	public delegate void SpeechReceivedDelegate(object sender, List<string> results);

	public delegate void ListenStatusChangedDelegate(object sender, ListenStatus result);

	public interface ISpeechToTextService
    {
        ListenStatus CurrentListenStatus { get; }
        bool MicrophoneAvailable { get; }
        bool CanRecognize { get; }

        void Listen();
		void StopListening();

        event SpeechReceivedDelegate SpeechReceived;
        event SpeechReceivedDelegate HypothesisGenerated;
        event ListenStatusChangedDelegate ListenStatusChanged;
    }
}
