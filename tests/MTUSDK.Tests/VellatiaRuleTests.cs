/*
 * Checks the device rules behind the vellatia controller. A started PIN session keeps its flow
 * registered with BusinessLogicManager and blocks a new smart-card transaction until
 * EndPINSession, and releasing a device ends a flow in progress. Each action checks the device
 * type before running, and the ARPC and card brand are built from the EMV data. The first two
 * tests look up the current flow through a device object built here, while the last two call the
 * helpers directly without the controller.
 */
using System.Threading;
using System.Threading.Tasks;
using MagTek;
using MTUSDK.WEBAPI;
using MTUSDK.WEBAPI.Helper;
using MTUSDK.WEBAPI.Models;
using MTUSDKNET;
using SOLRILIO.WEBAPI.Host;
using Xunit;

namespace MTUSDK.Tests
{
    /// <summary>
    /// Rules the api/vellatia actions rest on: one flow per device, release, device-type gates, ARPC and brand
    /// </summary>
    public class VellatiaRuleTests
    {
        private static readonly WebApiVELLATIAController Api = Vellatia.Api;

        private static IDevice Device(DeviceType type, string address)
        {
            // A new device object with the same type and address is enough to look up the flow the
            // controller started, as the asserts below rely on.
            return CoreAPI.createDevice(type, ConnectionType.USB, address, "", "", "", null);
        }

        [Fact]
        public void AStartedPINSessionHoldsTheDeviceUntilEndPINSession()
        {
            Vellatia.Device("MTUSDKDYNAFLEX,USB,DFF1");
            Vellatia.Attach(DeviceType.MTUSDKDYNAFLEX);
            Api.RequestPINWithSuppliedPAN(new EnterPINWithPANRequest { DeviceID = "DFF1", WaitTime = 5, PAN = "4111111111111111" });
            var session = BusinessLogicManager.GetCurrentBusinesLogic(Device(DeviceType.MTUSDKDYNAFLEX, "DFF1"));
            // The PIN request leaves its flow in the Start state.
            Assert.Equal(BL_State.Start, session.State);

            var card = Api.RequestSmartCard(new SmartCardRequest { DeviceID = "DFF1", WaitTime = 5, CardType = 2 });
            // A smart-card transaction cannot begin while that flow is held, but a raw command
            // still succeeds.
            Assert.Equal("Cannot initialize transaction!", card.ResultMessage);
            Assert.True(Api.RequestSendCommand(new SendCommandRequest { DeviceID = "DFF1", Data = "0108", WaitTime = 2 }).ResultStatus);

            Api.EndPINSession(new EndPinSessionRequest { DeviceID = "DFF1" });
            // EndPINSession removes the flow for the device.
            Assert.Null(BusinessLogicManager.GetCurrentBusinesLogic(Device(DeviceType.MTUSDKDYNAFLEX, "DFF1")));
        }

        [Fact]
        public async Task ReleasingTheDeviceEndsItsRunningFlow()
        {
            // The 3000 ms delay keeps the swipe waiting well past the release.
            Vellatia.Device("MTDEVICE_TYPE_TDYNAMO,USB,TDX1", "delay=3000");
            Vellatia.Attach(DeviceType.MTDEVICE_TYPE_TDYNAMO);
            var device = Device(DeviceType.MTDEVICE_TYPE_TDYNAMO, "TDX1");
            var swipe = Task.Run(() => Api.RequestCardSwipe(new CardSwipeRequest { DeviceID = "TDX1", WaitTime = 10 }));
            // Waits up to 50 × 20 ms = 1 s for the swipe's flow to register, so the release finds
            // a flow to end.
            for (int i = 0; i < 50 && BusinessLogicManager.GetCurrentBusinesLogic(device) == null; i++)
            {
                Thread.Sleep(20);
            }

            Assert.True(Api.ReleaseDevice(new ReleaseDeviceRequest { DeviceID = "TDX1" }).ResultStatus);
            // The swipe must return within 1500 ms, half the 3000 ms delay, so it ended because of
            // the release.
            Assert.Same(swipe, await Task.WhenAny(swipe, Task.Delay(1500))); // before the person swipes
            // The ended swipe reports "Unknown error", and its flow is gone.
            Assert.Equal("Unknown error", (await swipe).ResultMessage);
            Assert.Null(BusinessLogicManager.GetCurrentBusinesLogic(device));
        }

        [Fact]
        public void EachFlowAnswersOnlyForTheDeviceTypesItServes()
        {
            Vellatia.Device("MTDEVICE_TYPE_TDYNAMO,USB,TDG1;MTDEVICE_TYPE_TDYNAMO_BLUETOOTH,BLUETOOTH,TBG1;MTUSDKDYNAFLEX,USB,DFG1");
            Vellatia.Attach(DeviceType.MTDEVICE_TYPE_TDYNAMO);
            Vellatia.Attach(DeviceType.MTDEVICE_TYPE_TDYNAMO_BLUETOOTH);
            Vellatia.Attach(DeviceType.MTUSDKDYNAFLEX);

            // TDG1 and DFG1 get a refusal from the type gate, each worded by its own action.
            Assert.EndsWith("does not support this function!", Api.RequestPINWithPANFromCard(new RequestPINWithPANFromCardRequest { DeviceID = "TDG1" }).ResultMessage);
            Assert.Equal("Request Signature - TDG1 doesn't support this function!", Api.RequestSignature(new SignatureCaptureRequest { DeviceID = "TDG1" }).ResultMessage);
            Assert.Equal("Scan Barcode - TDG1 doesn't support this function!", Api.ScanBarCode(new ScanBarCodeRequest { DeviceID = "TDG1" }).ResultMessage);
            Assert.Equal("Show Barcode - TDG1 doesn't support this function!", Api.ShowBarCode(new ShowBarCodeRequest { DeviceID = "TDG1" }).ResultMessage);
            Assert.Equal("TDG1 does not support EMV Tags access", Api.RequestEMVTags(new RequestEMVTagsRequest { DeviceID = "TDG1" }).ResultMessage);
            Assert.Equal("Request Card Swipe - DFG1 doesn't support this function!", Api.RequestCardSwipe(new CardSwipeRequest { DeviceID = "DFG1" }).ResultMessage);
            // The status request on an unsupported type returns a null state instead of a message.
            Assert.Null(Api.RequestDeviceStatus(new DeviceStatusRequest { DeviceID = "DFG1" }).DeviceState);
            Assert.Equal("Device DFG1 does not support this function", Api.RequestEndEMVSession(new EndEMVSessionRequest { DeviceID = "DFG1" }).ResultMessage);
            // The Bluetooth device ends its session with the text "Transaction is cancelled".
            Assert.Equal("Transaction is cancelled", Api.RequestEndEMVSession(new EndEMVSessionRequest { DeviceID = "TBG1" }).ResultMessage);

            // The smart-card request itself succeeds on TDG1; the acquirer response is what names
            // the type as unsupported.
            Assert.True(Api.RequestSmartCard(new SmartCardRequest { DeviceID = "TDG1", WaitTime = 5, CardType = 2 }).ResultStatus);
            var arpc = (SmartCardResponse)Api.RequestSendAcquirerResponse(new SendAcquireResponseRequest { DeviceID = "TDG1" });
            Assert.Equal("Unsupported device - MTDEVICE_TYPE_TDYNAMO", arpc.ResultMessage);
        }

        [Fact]
        public void TheARPCCarriesTheIssuerAnswerAndTheDeviceGetsItInItsOwnLayout()
        {
            // Approved gives 8A023030, then the issuer data in tag 91 with its byte length.
            Assert.Equal("8A023030" + "91081122334455667788", CommonHelper.BuildARPC(true, false, "1122334455667788", null, null));
            // Declined gives 8A023035; data that is not hex, and empty strings, add no items.
            Assert.Equal("8A023035", CommonHelper.BuildARPC(false, false, "XX11", "", "")); // not hex: left out
            // With the second flag set the 8A item becomes 8A025A33; the odd-length "112" keeps
            // one whole byte, 11, and the fourth argument goes into tag 71 with length 03.
            Assert.Equal("8A025A33" + "910111" + "71039F1801", CommonHelper.BuildARPC(true, true, "112", "9F1801", null));

            // Header 001D is 29 bytes: the F9 tag and length (2) plus 27 bytes of KSN, DFDF55 and
            // DFDF25 items.
            string arqc = "001D" + "F91B" + "DFDF540AFFFF9876543210E00001" + "DFDF550100" + "DFDF250442313233";
            // This builder keeps only the DFDF25 item and adds the ARPC in FA/70, all under FF74
            // with length 10 = 16 bytes.
            Assert.Equal("FF7410" + "DFDF250442313233" + "FA0670048A023030", DynaFlex.buildAuthorizationPayload(arqc, "8A023030"));
            // This one keeps the whole F9 body and appends the FA item: F9 length 23 = 35, total
            // 37 = 0025; with the header that is 39 bytes, rounded to 40 plus four gives 44, so
            // five zero bytes pad it.
            Assert.Equal("0025F923" + "DFDF540AFFFF9876543210E00001DFDF550100DFDF250442313233" + "FA0670048A023030" + new string('0', 10),
                DynaPro.buildAuthorizationPayload(arqc, "8A023030"));
        }

        [Fact]
        public void TheCardBrandComesFromTheAIDElseFromTrack2AndOnlyWithSREDData()
        {
            SmartCardTransactionOutput Parse(string tags)
            {
                // Wraps the given tags in an F9 TLV, adds a two-byte length header and runs the
                // result through ParseTLVResponse.
                string body = new TLV("F9", tags).ToString();
                var response = new SmartCardResponse { TransactionOutput = new SmartCardTransactionOutput() };
                return CommonHelper.ParseTLVResponse(response, utils.HexStringToByteArray((body.Length / 2).ToString("X4") + body)).TransactionOutput;
            }
            string sred = new TLV("DFDF59", "5A0101").ToString() + new TLV("DFDF56", "FFFF0001").ToString();
            string track2 = new TLV("DFDF4D", Vellatia.Hex(";3714496353******=2512?")).ToString();

            // With the AID 9F06 present the brand follows the AID, and the AID is copied to
            // ApplicationIdentifier.
            var byAid = Parse(sred + track2 + new TLV("9F06", "A0000000041010"));
            Assert.Equal("MasterCard", byAid.CardBrand);
            Assert.Equal("A0000000041010", byAid.ApplicationIdentifier);
            // Without an AID the brand is taken from the masked track 2 instead.
            Assert.Equal("AmericanExpress", Parse(sred + track2).CardBrand);
            // Without the DFDF59 item neither the brand nor the masked track 2 is set, even with
            // an AID.
            var noSred = Parse(track2 + new TLV("9F06", "A0000000041010"));
            Assert.Null(noSred.CardBrand);
            Assert.Null(noSred.MaskedICCTrack2);
        }
    }
}
