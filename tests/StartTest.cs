/*
 * Starts the app twice: a blank phone opens the first-synchronisation page, which asks for the
 * setup tag, and a phone stored for DURAND Marie opens her home page, which leads to the emergency
 * numbers and back.
 */
using Xunit;

namespace Tests
{
    public class StartTest : AppTest
    {
        [Fact]
        public void AnEmptyPhoneAsksForTheStructuresTag()
        {
            var screen = Start();
            Assert.StartsWith("== FormPremiereSynchro ==", screen);
            Assert.Contains("Veuillez scanner la puce NFC pour paramétrer le mobile", screen);
        }

        [Fact]
        public void TheTextPhoneGoesToTheEmergencyNumbersAndBack()
        {
            Store();
            var screen = Start();
            Assert.StartsWith("== FormHome ==", screen);
            Assert.Contains("DURAND Marie", screen);
            Assert.StartsWith("== FormUrgence ==", Do("tap Urgence"));
            screen = Do("back");
            Assert.StartsWith("== FormHome ==", screen);
            Assert.Contains("DURAND Marie", screen);
        }
    }
}
