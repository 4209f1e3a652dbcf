// Stand-in for SpeechLib, the interop assembly of the SAPI 5 "Microsoft Speech Object Library" (sapi.dll).
// Plain replacement so the library runs here: the voice speaks nothing, keeps each text it was handed
// (Spoken) and so is always done.
using System;
using System.Collections.Generic;

namespace SpeechLib
{
    /// <summary>
    /// How Speak runs; only the asynchronous flag is used.
    /// </summary>
    [Flags]
    public enum SpeechVoiceSpeakFlags
    {
        SVSFlagsAsync = 1
    }

    /// <summary>
    /// Whether the voice is still speaking.
    /// </summary>
    public enum SpeechRunState
    {
        SRSEDone = 1
    }

    /// <summary>
    /// An installed voice.
    /// </summary>
    public class SpObjectToken
    {
    }

    /// <summary>
    /// The voices GetVoices finds.
    /// </summary>
    public class SpObjectTokens
    {
        private readonly List<SpObjectToken> _tokens;

        internal SpObjectTokens(List<SpObjectToken> tokens)
        {
            _tokens = tokens;
        }

        public SpObjectToken Item(int index)
        {
            return _tokens[index];
        }
    }

    /// <summary>
    /// The state of a voice.
    /// </summary>
    public class SpVoiceStatus
    {
        public SpeechRunState RunningState { get; internal set; }
    }

    /// <summary>
    /// A text-to-speech voice that speaks nothing: it keeps the texts and is done at once.
    /// </summary>
    public class SpVoice
    {
        private static readonly SpObjectToken _defaultVoice = new SpObjectToken();

        public SpVoice()
        {
            Voice = _defaultVoice;
            Status = new SpVoiceStatus { RunningState = SpeechRunState.SRSEDone };
            Spoken = new List<string>();
        }

        public SpObjectToken Voice { get; set; }

        public SpVoiceStatus Status { get; private set; }

        /// <summary>
        /// Every text handed to Speak, in order.
        /// </summary>
        public List<string> Spoken { get; private set; }

        /// <summary>
        /// The voices matching the attributes: here the one default voice.
        /// </summary>
        public SpObjectTokens GetVoices(string requiredAttributes, string optionalAttributes)
        {
            return new SpObjectTokens(new List<SpObjectToken> { _defaultVoice });
        }

        /// <summary>
        /// Keeps the text; nothing is spoken, so the voice stays done.
        /// </summary>
        public int Speak(string text, SpeechVoiceSpeakFlags flags)
        {
            Spoken.Add(text);
            return Spoken.Count;
        }
    }
}
