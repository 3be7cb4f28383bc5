/*
 * Checks SettingsValidator against a known-good BaxiCtrl, where -1 means accepted. Each broken
 * setting or request field must produce its own numeric reject code. The theory changes one
 * property at a time by name, so each code is tied to exactly one setting.
 */
using FENSAREX.BAXI;
using Xunit;

namespace QuasaRix.Tests.Baxi
{
    public class SettingsValidatorTests
    {
        /// <summary>
        /// Baseline that the theory first proves valid, so any result other than -1 afterwards
        /// comes from the single property it changes.
        /// </summary>
        internal static BaxiCtrl ValidSettings()
        {
            return new BaxiCtrl
            {
                LogFilePrefix = "baxi",
                LogFilePath = "/tmp",
                HostIpAddress = "127.0.0.1",
                HostPort = 9670,
                VendorInfoExtended = "QRX;1;0;0;",
                TraceLevel = 1,
                BaudRate = 9600,
                ComPort = 1,
                IndicateEotTransaction = 0,
                CutterSupport = 0,
                PrinterWidth = 24,
                DisplayWidth = 20,
                PowerCycleCheck = 0,
                TidSupervision = 0,
                AutoGetCustomerInfo = 0,
                TerminalReady = 0
            };
        }

        [Theory]
        [InlineData("LogFilePrefix", "a-prefix-over-twenty-chars", 7401)]
        [InlineData("LogFilePath", "/", 7402)]
        [InlineData("HostIpAddress", "host", 7403)]
        [InlineData("VendorInfoExtended", "QRX;1;0;0", 7404)]
        [InlineData("TraceLevel", 6, 7405)]
        [InlineData("BaudRate", 4800, 7406)]
        [InlineData("ComPort", 100, 7407)]
        [InlineData("ComPort", 0, 7416)]
        [InlineData("HostPort", 1023, 7408)]
        [InlineData("IndicateEotTransaction", 2, 7409)]
        [InlineData("PrinterWidth", 9, 7411)]
        [InlineData("DisplayWidth", 9, 7412)]
        [InlineData("TerminalReady", -1, 7420)]
        public void EachBadSettingGivesItsRejectCode(string property, object value, int code)
        {
            BaxiCtrl ctrl = ValidSettings();
            Assert.Equal(-1, new SettingsValidator(ctrl).ValidateSettings());

            // Sets the property by name through reflection. The boxed value must match the
            // property type, or SetValue throws.
            typeof(BaxiCtrl).GetProperty(property).SetValue(ctrl, value);

            // A new validator is built on the changed object. ComPort shows that one setting can
            // give different codes: 7407 for 100 and 7416 for 0.
            Assert.Equal(code, new SettingsValidator(ctrl).ValidateSettings());
        }

        [Fact]
        public void TransferChecksOperatorAndPaymentConditionCode()
        {
            SettingsValidator validator = new SettingsValidator(ValidSettings());
            PaymentRequest request = new PaymentRequest(PaymentRequest.RequestKind.SND_TXN) { merchantId = "0000", transactionType = 48, currencyCode = 48, statusFlag = 48 };
            Assert.Equal(-1, validator.ValidateMessage(request));

            request.code = "A1!";
            // Both code values are refused, with different numbers: 7512 for the one containing a
            // symbol and 7511 for the four-letter one.
            Assert.Equal(7512, validator.ValidateMessage(request));
            request.code = "ABCD";
            Assert.Equal(7511, validator.ValidateMessage(request));
            // code is reset to null so the later refusal comes only from the letter in merchantId.
            request.code = null;
            request.merchantId = "00A0";
            Assert.NotEqual(-1, validator.ValidateMessage(request));
        }

        [Fact]
        public void AdministrationAndCardDataCommandsAreChecked()
        {
            SettingsValidator validator = new SettingsValidator(ValidSettings());

            Assert.Equal(-1, validator.ValidateDisplayCode(0x3130, "0000"));
            Assert.NotEqual(-1, validator.ValidateDisplayCode(0x2000, "0000"));
            // Request code 50 with text passes, while 51, or 50 with empty text, is refused.
            Assert.Equal(-1, validator.ValidateRequestCode(50, "TRACK2"));
            Assert.NotEqual(-1, validator.ValidateRequestCode(51, "TRACK2"));
            Assert.NotEqual(-1, validator.ValidateRequestCode(50, ""));
        }
    }
}
