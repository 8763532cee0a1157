/*
 * Checks that CallControlInfo.CompareTo returns 0 for two updates with equal status and Hold
 * button state, and non-zero when only the status or only the Hold button's Enabled flag differs.
 * Each update is built fresh by Call with the same id and caller number.
 */
using Lorvolin.CA.OutlookIntegrationDataContracts;
using Xunit;

namespace Lorvolin.Tests
{
    /// <summary>
    /// The call toolbars redraw only when CompareTo says a call update differs from the last one.
    /// </summary>
    public class CallControlInfoTests
    {
        private static CallControlInfo Call(string status, bool holdEnabled)
        {
            CallControlInfo info = new CallControlInfo { CallId = "1", CallerNumber = "0301234", CallStatus = status };
            // Only the Hold entry is set, so the third assertion turns on this one Enabled flag.
            info.CallControlButton[CallControlButtonType.Hold] = new CallControlButtonState { Visible = true, Enabled = holdEnabled };
            return info;
        }

        [Fact]
        public void CompareToSeesStatusAndButtonChangesOnly()
        {
            Assert.Equal(0, Call("Talking", true).CompareTo(Call("Talking", true)));
            Assert.NotEqual(0, Call("Talking", true).CompareTo(Call("Hold", true)));
            Assert.NotEqual(0, Call("Talking", true).CompareTo(Call("Talking", false)));
        }
    }
}
