/*
 * Contract for speech output; language defaults to en-US, and GetInstalledLanguages lists the
 * other choices.
 */
using System.Collections.Generic;

namespace DeliveryPlus.Core.Services
{
    public interface ITextToSpeechService
    {
        bool CanSpeak { get; }
        void Speak(string text, string language = "en-US");
        IEnumerable<string> GetInstalledLanguages();
    }
}
