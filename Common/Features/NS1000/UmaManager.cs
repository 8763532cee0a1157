namespace Lorvolin.CA.OutlookIntegrationCommon.Features.NS1000
{
    /// <summary>
    /// The phone system's unified messaging: plays a voice mail on the user's phone.
    /// </summary>
    public class UmaManager
    {
        /// <summary>Asks the phone system to play the voice mail file (bare file name) on the user's phone.</summary>
        public void CallUma(string fileName) { throw new System.NotImplementedException(); }
        /// <summary>The message type the phone system gives for the voice file (bare file name).</summary>
        public string GetVoiceMessageType(string fileName) { throw new System.NotImplementedException(); }
    }
}
