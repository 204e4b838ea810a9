/*
 * Runs each api/vellatia controller action against a simulated device, checking its success output
 * and one failure path. Vellatia.Device sets the simulated device list and per-test behaviour such
 * as delay, cancel, timeout or state, and Attach calls RequestDeviceList for a device type so
 * later requests can name a device by address. The signature and barcode-scan tests use MPPSCRA
 * devices without calling Attach and still reach them. Hex turns expected ASCII into the uppercase
 * hex that the outputs use.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MTUSDK.WEBAPI.Models;
using SOLRILIO.WEBAPI.Host;
using Xunit;
using DeviceType = MTUSDKNET.DeviceType;

namespace MTUSDK.Tests
{
    /// <summary>
    /// The controller as the host joins it, and the simulated device: each test uses its own device address, since the
    /// DeviceManager keeps the devices it knows across tests
    /// </summary>
    internal static class Vellatia
    {
        /// <summary>
        /// One controller instance is shared by this class and the rule tests, so whatever it or
        /// the DeviceManager holds carries from one test to the next.
        /// </summary>
        internal static readonly WebApiVELLATIAController Api = new WebApiVELLATIAController();

        internal static void Device(string devices, params string[] more)
        {
            // Each call starts from the same default card, PIN, KSN and serial settings; the extra
            // settings are appended after them, which is how a test adds an action, a state or a
            // longer delay.
            Simulated.Device(new[] { "devices=" + devices, "delay=50", "serial=B1234567", "ksn=FFFF9876543210E00001",
                "track1=%B4111111111111111^DOE/JOHN^2512101?", "track2=;4111111111111111=2512101?", "pan=4761739001010010",
                "expiry=2512", "name=DOE/JOHN", "aid=A0000000031010", "pin=1234", "manual.pan=5413330089010434",
                "manual.expiry=2612", "manual.cvv=123", "signature=0102030405060708", "barcode=HELLO-QR-123" }.Concat(more).ToArray());
        }

        /// <summary>Makes the DeviceManager know the attached devices of that type (RequestDeviceList registers them)</summary>
        internal static void Attach(DeviceType type)
        {
            Api.RequestDeviceList(new ListDeviceRequest { DeviceType = type });
        }

        internal static string Hex(string text)
        {
            // ASCII bytes as uppercase hex without separators, e.g. "123" gives "313233".
            return BitConverter.ToString(Encoding.ASCII.GetBytes(text)).Replace("-", "");
        }
    }

    public class VellatiaActionTests
    {
        private static readonly WebApiVELLATIAController Api = Vellatia.Api;

        [Fact]
        public void CheckHealth()
        {
            // Needs no device; the answer is a fixed pair of strings.
            Assert.Equal(new[] { "TelsaLio VELLATIA WEB API", "OK" }, Api.CheckHealth());
        }

        [Fact]
        public void ConnectDevice()
        {
            Vellatia.Device("MTUSDKDYNAFLEX,USB,DFC1");
            var request = new ConnectDeviceRequest { DeviceType = "MTUSDKDYNAFLEX", ConnectionType = "USB", DeviceAddress = "DFC1" };
            var connected = Api.ConnectDevice(request);
            Assert.True(connected.ResultStatus);
            Assert.Equal("USB://DFC1", connected.DeviceID);
            // Connecting again with the same request returns the same ID.
            Assert.Equal("USB://DFC1", Api.ConnectDevice(request).DeviceID);

            // A type string that is not one of the recognised names fails with a message rather
            // than an exception.
            request.DeviceType = "DYNAFLEX";
            Assert.Equal("Failed to connect device", Api.ConnectDevice(request).ResultMessage);
        }

        [Fact]
        public void RequestDeviceList()
        {
            Vellatia.Device("MTDEVICE_TYPE_TDYNAMO,USB,TDL1;MTDEVICE_TYPE_TDYNAMO_BLUETOOTH,BLUETOOTH,TBL1;MPPSCRA,USB,PPL1");
            var devices = Api.RequestDeviceList(new ListDeviceRequest()).Devices;
            // The unfiltered list gives the two devices in the order configured and leaves out the
            // MPPSCRA one, which only appears when its type is asked for.
            Assert.Equal(new[] { "TDL1/MTDEVICE_TYPE_TDYNAMO/USB", "TBL1/MTDEVICE_TYPE_TDYNAMO_BLUETOOTH/BLUETOOTH" },
                devices.Select(d => d.DeviceID + "/" + d.DeviceType + "/" + d.ConnectionType));
            Assert.Equal("PPL1", Api.RequestDeviceList(new ListDeviceRequest { DeviceType = DeviceType.MPPSCRA }).Devices.Single().Address);

            // An empty devices setting gives an empty list, not null.
            Vellatia.Device("");
            Assert.Empty(Api.RequestDeviceList(new ListDeviceRequest()).Devices);
        }

        [Fact]
        public void RequestDeviceStatus()
        {
            Vellatia.Device("MTDEVICE_TYPE_TDYNAMO,USB,TDS1", "state=05", "cardpresent=true");
            // Attach must run first so the address TDS1 resolves to a known device.
            Vellatia.Attach(DeviceType.MTDEVICE_TYPE_TDYNAMO);
            var status = Api.RequestDeviceStatus(new DeviceStatusRequest { DeviceID = "TDS1" });
            Assert.Equal("05", status.DeviceState);
            Assert.True(status.CardPresent);
            // A second call returns the same state.
            Assert.Equal("05", Api.RequestDeviceStatus(new DeviceStatusRequest { DeviceID = "TDS1" }).DeviceState);

            // An unknown address throws InvalidOperationException instead of returning a failed
            // response.
            Assert.Throws<InvalidOperationException>(() => Api.RequestDeviceStatus(new DeviceStatusRequest { DeviceID = "TDS9" }));
        }

        [Fact]
        public async Task RequestOperationStatus()
        {
            // Operation status is controller-wide (it names the DeviceID), so the release with no
            // DeviceID and the pause come first so that the status read below belongs to this
            // test's swipe.
            Api.ReleaseDevice(new ReleaseDeviceRequest());
            Thread.Sleep(100);
            Vellatia.Device("MTDEVICE_TYPE_TDYNAMO,USB,TDO1", "delay=600");
            Vellatia.Attach(DeviceType.MTDEVICE_TYPE_TDYNAMO);
            var swipe = Task.Run(() => Api.RequestCardSwipe(new CardSwipeRequest { DeviceID = "TDO1", WaitTime = 5 }));
            // The 600 ms device delay outlasts this 300 ms sleep, so the swipe is still running
            // when the status is read.
            Thread.Sleep(300);
            var during = Api.RequestOperationStatus();
            Assert.Equal("TDO1", during.DeviceID);
            Assert.Equal(OperationStatus.BUSY, during.OperationStatus);
            Assert.True((await swipe).ResultStatus);
            // Once the swipe completes the status drops back to IDLE; with no devices configured
            // it becomes UNKNOWN.
            Assert.Equal(OperationStatus.IDLE, Api.RequestOperationStatus().OperationStatus);

            Vellatia.Device("");
            Assert.Equal(OperationStatus.UNKNOWN, Api.RequestOperationStatus().OperationStatus);
        }

        [Fact]
        public void DisplayMessage()
        {
            Vellatia.Device("MTDEVICE_TYPE_TDYNAMO,USB,TDD1");
            Vellatia.Attach(DeviceType.MTDEVICE_TYPE_TDYNAMO);
            var shown = Api.DisplayMessage(new DisplayMessageRequest { DeviceID = "TDD1", MessageID = 3 });
            Assert.True(shown.ResultStatus);
            // Without a WaitTime the result text is "End"; with WaitTime 2 it is "Ok".
            Assert.Equal("End", shown.ResultMessage);
            Assert.Equal("Ok", Api.DisplayMessage(new DisplayMessageRequest { DeviceID = "TDD1", MessageID = 3, WaitTime = 2 }).ResultMessage);

            // A null request comes back as a failed response, not an exception.
            Assert.Equal("Invalid request", Api.DisplayMessage(null).ResultMessage);
        }

        [Fact]
        public void RequestCardSwipe()
        {
            Vellatia.Device("MTDEVICE_TYPE_TDYNAMO,USB,TDW1");
            Vellatia.Attach(DeviceType.MTDEVICE_TYPE_TDYNAMO);
            // Two rounds show the device is free again after a finished swipe.
            for (int i = 0; i < 2; i++)
            {
                var swipe = Api.RequestCardSwipe(new CardSwipeRequest { DeviceID = "TDW1", WaitTime = 5 });
                Assert.True(swipe.ResultStatus);
                var card = swipe.CardSwipeOutput;
                Assert.Equal(Vellatia.Hex(";4111111111111111=2512101?"), card.Track2);
                Assert.Equal(Vellatia.Hex("%B4111111111111111^DOE/JOHN^2512101?"), card.EncryptedTrack1);
                // No track3 setting is given: tracks 1 and 2 report 0 and track 3 reports 1.
                Assert.Equal(new byte[] { 0, 0, 1 }, new[] { card.Track1Status, card.Track2Status, card.Track3Status });
                Assert.Equal("FFFF9876543210E00001", card.KSN);
                Assert.Equal("B1234567", card.TelsaLioSerialNumber);
            }

            // An address never registered by Attach gives a "Cannot open device" message rather
            // than the exception RequestDeviceStatus throws.
            Assert.Equal("Cannot open device - TDW9", Api.RequestCardSwipe(new CardSwipeRequest { DeviceID = "TDW9" }).ResultMessage);
        }

        [Fact]
        public void RequestManualCard()
        {
            Vellatia.Device("MTDEVICE_TYPE_TDYNAMO,USB,TDM1");
            Vellatia.Attach(DeviceType.MTDEVICE_TYPE_TDYNAMO);
            var manual = Api.RequestManualCard(new ManualCardRequest { DeviceID = "TDM1", WaitTime = 5, Amount = 1.5m });
            Assert.True(manual.ResultStatus);
            Assert.Equal("Card information entered", manual.ResultMessage);
            // Track2 is assembled from the manual settings as ";" + PAN + "=" + expiry + "?", here
            // ;5413330089010434=2612?, and the CVV comes back as Track3.
            Assert.Equal(Vellatia.Hex(";5413330089010434=2612?"), manual.CardManualOutput.Track2);
            Assert.Equal(Vellatia.Hex("123"), manual.CardManualOutput.Track3);

            Vellatia.Device("MTDEVICE_TYPE_TDYNAMO,USB,TDM1", "action=cancel");
            manual = Api.RequestManualCard(new ManualCardRequest { DeviceID = "TDM1", WaitTime = 5 });
            // A cancelled entry returns the message "Cancelled" with no output object.
            Assert.Equal("Cancelled", manual.ResultMessage);
            Assert.Null(manual.CardManualOutput);
        }

        [Fact]
        public void RequestSmartCardThenApprovingAcquirerResponse()
        {
            Vellatia.Device("MTUSDKDYNAFLEX,USB,DFS1");
            Vellatia.Attach(DeviceType.MTUSDKDYNAFLEX);
            SmartCardResponse arqc = null, batch = null;
            // Simulated.Logged returns the log text written while the action ran, so the logs of
            // both steps can be searched together below.
            string log = Simulated.Logged(() => arqc = Api.RequestSmartCard(new SmartCardRequest { DeviceID = "DFS1", WaitTime = 5, Amount = 12.34m, PaymentMethods = new[] { "Contact", "Contactless" } }));
            Assert.True(arqc.ResultStatus);
            Assert.Equal("ARQC received", arqc.ResultMessage);
            Assert.Equal("Visa", arqc.TransactionOutput.CardBrand);
            // The configured PAN 4761739001010010 keeps its first six and last four digits with
            // six asterisks between, followed by =2512 from the expiry setting.
            Assert.Equal(Vellatia.Hex(";476173******0010=2512?"), arqc.TransactionOutput.MaskedICCTrack2);
            Assert.Equal("FFFF9876543210E00001", arqc.TransactionOutput.KSN);
            Assert.Equal("02", arqc.TransactionOutput.CardType);
            // 12.34m appears in tag 9F02 as 000000001234.
            Assert.Contains("9F0206000000001234", arqc.TransactionOutput.ARQCData);

            // The answer is cast to the non-Ex response type because the transaction was started
            // with RequestSmartCard; approval status 0 puts the 8A023030 item in the batch.
            log += Simulated.Logged(() => batch = (SmartCardResponse)Api.RequestSendAcquirerResponse(new SendAcquireResponseRequest { DeviceID = "DFS1", ApprovalStatus = 0, IssuerAuthenticationData = "1122334455667788" }));
            Assert.Contains("EMV BATCH", log);
            Assert.DoesNotContain(Vellatia.Hex("DOE/JOHN"), log); // the cardholder name stays out of the log
            Assert.Equal("Batch data received", batch.ResultMessage);
            Assert.Equal(3, batch.TransactionOutput.OperationStatus); // Approved
            Assert.EndsWith("8A023030DFDF1A0100", batch.TransactionOutput.BatchData);

            // With that transaction finished, a further acquirer response for the device is
            // refused with a message.
            var none = (SmartCardResponse)Api.RequestSendAcquirerResponse(new SendAcquireResponseRequest { DeviceID = "DFS1" });
            Assert.Equal("Device - DFS1 should be in an EMV transaction.", none.ResultMessage);
        }

        [Fact]
        public void RequestSmartCardExThenDecliningAcquirerResponse()
        {
            Vellatia.Device("MTUSDKDYNAPRO,USB,DPS1");
            Vellatia.Attach(DeviceType.MTUSDKDYNAPRO);
            SmartCardExResponse arqc = null;
            // The same check that the cardholder name stays out of the log, made inline for the Ex
            // flow.
            Assert.DoesNotContain(Vellatia.Hex("DOE/JOHN"), Simulated.Logged(() => arqc = Api.RequestSmartCardEx(new SmartCardRequest { DeviceID = "DPS1", WaitTime = 5, Amount = 5, CardType = 2 })));
            Assert.True(arqc.ResultStatus);
            Assert.Equal("ARQC received", arqc.ResultMessage);
            Assert.Equal("FFFF9876543210E00001", arqc.TransactionOutput[0].KSN);

            // Started with RequestSmartCardEx, the answer here is a SmartCardExResponse; approval
            // status 1 makes ResultStatus false and puts 8A023035 in the second output's data.
            var batch = Assert.IsType<SmartCardExResponse>(Api.RequestSendAcquirerResponse(new SendAcquireResponseRequest { DeviceID = "DPS1", ApprovalStatus = 1 }));
            Assert.Equal("Batch data received", batch.ResultMessage);
            Assert.False(batch.ResultStatus);
            Assert.Equal(1, batch.TransactionOutput[1].OperationStatus); // Declined
            Assert.EndsWith("8A023035DFDF1A0101", batch.TransactionOutput[1].Data);

            Vellatia.Device("MTUSDKDYNAPRO,USB,DPS1", "action=timeout");
            // With action=timeout the Ex request ends with the message "Timeout".
            Assert.Equal("Timeout", Api.RequestSmartCardEx(new SmartCardRequest { DeviceID = "DPS1", WaitTime = 5, CardType = 2 }).ResultMessage);
        }

        [Fact]
        public void RequestEMVTags()
        {
            Vellatia.Device("MTUSDKDYNAPRO,USB,DPT1");
            Vellatia.Attach(DeviceType.MTUSDKDYNAPRO);
            // TagOperation 4 writes the TLV 9F1A with the value 0840.
            var write = Api.RequestEMVTags(new RequestEMVTagsRequest { DeviceID = "DPT1", TagType = 1, TagOperation = 4, Data = "9F1A020840" });
            Assert.Equal("Success", write.ResultMessage);
            // TagOperation 0 reads: Data lists the wanted tags with zero length, and the reply
            // gives 9F1A with the value just written and 5A with the configured PAN.
            var read = Api.RequestEMVTags(new RequestEMVTagsRequest { DeviceID = "DPT1", TagType = 1, TagOperation = 0, Data = "9F1A005A00" });
            Assert.True(read.ResultStatus);
            Assert.Equal("9F1A020840" + "5A084761739001010010", read.EMVTagOutput.EMVTagData);

            // An unregistered address throws.
            Assert.Throws<InvalidOperationException>(() => Api.RequestEMVTags(new RequestEMVTagsRequest { DeviceID = "DPT9" }));
        }

        [Fact]
        public void RequestEndEMVSession()
        {
            Vellatia.Device("MTDEVICE_TYPE_TDYNAMO,USB,TDE1", "state=03", "cardpresent=false");
            Vellatia.Attach(DeviceType.MTDEVICE_TYPE_TDYNAMO);
            // The reply reports the state and card presence from the device settings, 03 and
            // false.
            var ended = Api.RequestEndEMVSession(new EndEMVSessionRequest { DeviceID = "TDE1", EndSessionDisplayMessage = 2 });
            Assert.True(ended.ResultStatus);
            Assert.Equal("03", ended.DeviceState);
            Assert.False(ended.CardPresent);

            Assert.Throws<InvalidOperationException>(() => Api.RequestEndEMVSession(new EndEMVSessionRequest { DeviceID = "TDE9" }));
        }

        [Fact]
        public void RequestPINWithSuppliedPAN()
        {
            Vellatia.Device("MTDEVICE_TYPE_TDYNAMO,USB,TDP1");
            Vellatia.Attach(DeviceType.MTDEVICE_TYPE_TDYNAMO);
            // One request object is reused by both rounds and by the cancel case.
            var request = new EnterPINWithPANRequest { DeviceID = "TDP1", WaitTime = 5, PINMode = 1, MinPINLength = 4, MaxPINLength = 12, PAN = "4111111111111111", Format = 1 };
            for (int i = 0; i < 2; i++)
            {
                var pin = Api.RequestPINWithSuppliedPAN(request);
                Assert.Equal("PIN received", pin.ResultMessage);
                // The PAN field is four zeros plus the twelve rightmost digits before the check
                // digit, 111111111111; XOR gives 34^11=25 and FF^11=EE.
                Assert.Equal("041225EEEEEEEEEE", pin.PINBlock); // format 0: 041234FF.. XOR 0000111111111111
                Assert.Equal("FFFF9876543210E00001", pin.KSN);
                // State End: the session is closed, and the second round runs without
                // EndPINSession.
                Assert.Equal(PINSessionState.End, pin.State);
            }

            Vellatia.Device("MTDEVICE_TYPE_TDYNAMO,USB,TDP1", "action=cancel");
            // A cancelled PIN entry returns "Cancel".
            Assert.Equal("Cancel", Api.RequestPINWithSuppliedPAN(request).ResultMessage);
        }

        [Fact]
        public void RequestPINWithPANFromCard()
        {
            Vellatia.Device("MTUSDKDYNAFLEX,USB,DFP1");
            Vellatia.Attach(DeviceType.MTUSDKDYNAFLEX);
            var request = new RequestPINWithPANFromCardRequest { DeviceID = "DFP1", WaitTime = 5, Format = 1, UserSupplyPANMethods = new[] { "MSR", "Contact" } };
            var pin = Api.RequestPINWithPANFromCard(request);
            Assert.Equal("PAN and PIN received", pin.ResultMessage);
            // The PAN comes from the card setting pan, not from manual.pan.
            Assert.Equal("4761739001010010", pin.PAN.Data);
            // Worked: the PAN digits 173900101001 form 0000173900101001, and XOR with
            // 041234FFFFFFFFFF gives 04 12 23 C6 FF EF EF FE.
            Assert.Equal("041223C6FFEFEFFE", pin.PINBlock);
            Assert.Equal(PINSessionState.Started, pin.State);
            // This session stays Started, so it is ended here before the timeout case reuses the
            // device.
            Assert.True(Api.EndPINSession(new EndPinSessionRequest { DeviceID = "DFP1" }).ResultStatus);

            Vellatia.Device("MTUSDKDYNAFLEX,USB,DFP1", "action=timeout");
            Assert.Equal("Timeout", Api.RequestPINWithPANFromCard(request).ResultMessage);
        }

        [Fact]
        public void EndPINSession()
        {
            Vellatia.Device("MTUSDKDYNAFLEX,USB,DFN1");
            Vellatia.Attach(DeviceType.MTUSDKDYNAFLEX);
            // With no PINMode, Format or length limits given, the session on this device stays
            // Started.
            var pin = Api.RequestPINWithSuppliedPAN(new EnterPINWithPANRequest { DeviceID = "DFN1", WaitTime = 5, PAN = "4111111111111111" });
            Assert.Equal(PINSessionState.Started, pin.State);
            var end = Api.EndPINSession(new EndPinSessionRequest { DeviceID = "DFN1", Option = EndPinSessionOptions.Success });
            Assert.True(end.ResultStatus);
            Assert.Equal("Session Ended", end.ResultMessage);

            // A second end finds no session and says so.
            Assert.Equal("Cannot find current PIN Session!", Api.EndPINSession(new EndPinSessionRequest { DeviceID = "DFN1" }).ResultMessage);
        }

        [Fact]
        public void RequestSendCommand()
        {
            Vellatia.Device("MTDEVICE_TYPE_TDYNAMO,USB,TDC1");
            Vellatia.Attach(DeviceType.MTDEVICE_TYPE_TDYNAMO);
            // Data is sent as hex and the reply is three bytes.
            var response = Api.RequestSendCommand(new SendCommandRequest { DeviceID = "TDC1", Data = "0108", WaitTime = 2 });
            Assert.True(response.ResultStatus);
            Assert.Equal("010008", response.Data); // acknowledgement: endpoint, status 00, command id

            // A null request returns a failed response with its own wording.
            Assert.Equal("Invalid request!", Api.RequestSendCommand(null).ResultMessage);
        }

        [Fact]
        public void RequestSignature()
        {
            Vellatia.Device("MPPSCRA,USB,PPS1");
            // The MPPSCRA device is reached without Attach; the signature setting comes back as
            // the bytes 01 to 08.
            var signature = Api.RequestSignature(new SignatureCaptureRequest { DeviceID = "PPS1", WaitTime = 5 });
            Assert.True(signature.ResultStatus);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, signature.SignatureOutput.SignatureData);

            Vellatia.Device("MPPSCRA,USB,PPS1", "action=timeout");
            // A timed-out capture reports its status as text naming the operation and TIME_OUT.
            Assert.Equal("SIGNATURE_CAPTURE,TIME_OUT", Api.RequestSignature(new SignatureCaptureRequest { DeviceID = "PPS1", WaitTime = 5 }).ResultMessage);
        }

        [Fact]
        public void ScanBarCode()
        {
            Vellatia.Device("MPPSCRA,USB,PPB1");
            var barcode = Api.ScanBarCode(new ScanBarCodeRequest { DeviceID = "PPB1", WaitTime = 5 });
            Assert.True(barcode.ResultStatus);
            // The barcode text comes back as hex, together with the configured KSN.
            Assert.Equal(Vellatia.Hex("HELLO-QR-123"), barcode.Data);
            Assert.Equal("FFFF9876543210E00001", barcode.KSN);

            Vellatia.Device("MPPSCRA,USB,PPB1", "action=cancel");
            // A cancelled scan returns "CANCEL".
            Assert.Equal("CANCEL", Api.ScanBarCode(new ScanBarCodeRequest { DeviceID = "PPB1", WaitTime = 5 }).ResultMessage);
        }

        [Fact]
        public void ShowBarCode()
        {
            Vellatia.Device("PP_SCRA,USB,PSB1");
            Vellatia.Attach(DeviceType.PP_SCRA);
            // Two rounds show the device accepts a second display.
            for (int i = 0; i < 2; i++)
            {
                var shown = Api.ShowBarCode(new ShowBarCodeRequest { DeviceID = "PSB1", WaitTime = 5, Message = "https://pay.example/1", Prompt = "Scan" });
                Assert.True(shown.ResultStatus);
                Assert.Equal("SUCCESS", shown.ResultMessage);
            }

            // Unlike DisplayMessage, a null request here throws an Exception whose message is
            // "Invalid request".
            Assert.Equal("Invalid request", Assert.Throws<Exception>(() => Api.ShowBarCode(null)).Message);
        }

        [Fact]
        public void ReleaseDeviceAndReleaseDeviceEx()
        {
            Vellatia.Device("MTDEVICE_TYPE_TDYNAMO,USB,TDR1;MTDEVICE_TYPE_TDYNAMO,USB,TDR2");
            Vellatia.Attach(DeviceType.MTDEVICE_TYPE_TDYNAMO);
            // Both release forms free a registered device and name it in the message.
            Assert.Equal("Device(TDR1) is released!", Api.ReleaseDevice(new ReleaseDeviceRequest { DeviceID = "TDR1" }).ResultMessage);
            var released = Api.ReleaseDeviceEx(new ReleaseDeviceExRequest { DeviceID = "TDR2", EndSessionDisplayMessage = 1 });
            Assert.True(released.ResultStatus);
            Assert.Equal("Device(TDR2) is released!", released.ResultMessage);

            // Releasing TDR1 again reports that it is not open.
            Assert.Equal("Device is not open!", Api.ReleaseDevice(new ReleaseDeviceRequest { DeviceID = "TDR1" }).ResultMessage);
        }
    }
}
