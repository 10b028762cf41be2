// Stand-in for the NFCForms plug-in (Poz1.NFCForms): tag events, and the Android side that reads a scanned tag from an intent.
using System;
using NdefLibrary.Ndef;

namespace Poz1.NFCForms.Abstract
{
    public interface INfcForms
    {
        event EventHandler<NfcFormsTag> NewTag;
        event EventHandler<NfcFormsTag> TagConnected;
        event EventHandler<NfcFormsTag> TagDisconnected;
    }

    /// <summary>A scanned tag and the NDEF message read from it.</summary>
    public class NfcFormsTag
    {
        public bool IsNdefSupported { get; set; }
        public NdefMessage NdefMessage { get; set; }
    }
}

namespace Poz1.NFCForms.Droid
{
    using Poz1.NFCForms.Abstract;

    public class NfcForms : INfcForms
    {
        public event EventHandler<NfcFormsTag> NewTag;
        // Never raised: an intent delivers a tag that has already been read.
        public event EventHandler<NfcFormsTag> TagConnected;
        public event EventHandler<NfcFormsTag> TagDisconnected;

        public NfcForms()
        {
        }

        /// <summary>Reads the tag's raw NDEF bytes from the intent and raises NewTag; an intent without them is ignored.</summary>
        public void OnNewIntent(object sender, Android.Content.Intent intent)
        {
            if (intent == null)
                return;
            byte[] bytes = intent.GetByteArrayExtra(Android.Nfc.NfcAdapter.ExtraNdefMessages);
            if (bytes == null || bytes.Length == 0)
                return;
            NfcFormsTag tag = new NfcFormsTag();
            tag.IsNdefSupported = true;
            tag.NdefMessage = NdefMessage.FromByteArray(bytes);
            EventHandler<NfcFormsTag> handler = NewTag;
            if (handler != null)
                handler(this, tag);
        }
    }
}
