using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using SOLRILIO.WEBAPI;
using SOLRILIO.WEBAPI.Host;
using Xunit;
using static SOLRILIO.WEBAPI.MTPPSCRACommon;

namespace MTUSDK.Tests
{
    /// <summary>
    /// The api/solriliohost actions, one each, through the host's controller against the simulated PIN pad
    /// </summary>
    public class SolrilioActionTests
    {
        internal const string Pad = "USB://PP01", Ksn = "9010010B1234560000A1";

        internal static WebApiPPSCRAController Host()
        {
            return new WebApiPPSCRAController { Request = new HttpRequestMessage(), Configuration = new HttpConfiguration() };
        }

        /// <summary>A PIN pad holding a Visa chip card; later lines override earlier ones</summary>
        internal static void Pinpad(params string[] lines)
        {
            Simulated.Device(new[] { "devices=MPPSCRA,USB,PP01", "serial=B123456", "ksn=" + Ksn, "pan=4761739001010010", "expiry=2512",
                "name=DOE/JOHN", "aid=A0000000031010", "delay=20" }.Concat(lines).ToArray());
        }

        internal static RequestSmartCardRequest Chip(bool quickChip = false)
        {
            return new RequestSmartCardRequest { DeviceID = Pad, ConfirmationWaitTime = 2, Amount = 12.34m, CashBack = 0, QwickChipMode = quickChip };
        }

        [Fact]
        public async Task OperationStatusIsBusyWhileTheDeviceIsAsked()
        {
            Pinpad("track2=;4111111111111111=2512101?", "delay=2000");
            var swipe = Task.Run(() => Host().RequestCardSwipe(new RequestCardSwipeRequest { DeviceID = Pad, WaitTime = 4 }));
            var during = Host().RequestOperationStatus();
            while (during.OperationStatus != OperationStatus.BUSY && !swipe.IsCompleted)
            {
                await Task.Delay(20);
                during = Host().RequestOperationStatus();
            }
            await swipe;

            Assert.Equal(OperationStatus.BUSY, during.OperationStatus);
            Assert.Equal(Pad, during.DeviceID);
            Assert.Equal(OperationStatus.IDLE, Host().RequestOperationStatus().OperationStatus);
        }

        [Fact]
        public void CardSwipeOnANewConnectionReturnsTheTracksAndClosesIt()
        {
            Pinpad("track1=%B4111111111111111^DOE/JOHN^2512101?", "track2=;4111111111111111=2512101?");
            var card = Host().RequestCardSwipe(new RequestCardSwipeRequest { DeviceID = Pad, WaitTime = 2, CreateNewConnection = true,
                EndSession = true, CloseDevice = true }).CardSwipeOutput;

            Assert.Equal(0, card.CardOperationStatus);
            Assert.Equal("%B4111111111111111^DOE/JOHN^2512101?", card.Track1);
            Assert.Equal("4111111111111111", card.PANData);
            Assert.Equal(1, card.Track3Status);
            Assert.Equal(Ksn, card.KSN);
            Assert.Equal("B123456", card.TelsaLioSerialNumber);
            // the new connection is closed: a second one can be made
            Assert.Equal(0, Host().RequestCardSwipe(new RequestCardSwipeRequest { DeviceID = Pad, WaitTime = 2, CreateNewConnection = true,
                CloseDevice = true }).CardSwipeOutput.CardOperationStatus);
        }

        [Fact]
        public void ManualCardReturnsTheKeyedPanExpiryAndCvv()
        {
            Pinpad("manual.pan=5454545454545454", "manual.expiry=2612", "manual.cvv=123");
            var card = Host().RequestManualCard(new RequestManualCardRequest { DeviceID = Pad, WaitTime = 2 }).CardManualOutput;

            Assert.Equal(";5454545454545454=2612?", card.Track2);
            Assert.Equal("123", card.Track3);
            Assert.Equal("5454545454545454", card.PANData);
        }

        [Fact]
        public void PinReturnsKsnAndFormat0BlockJoinedByTheSeparator()
        {
            Pinpad("pin=1234");
            var pin = Host().RequestPIN(new RequestPINRequest { DeviceID = Pad, WaitTime = 2, FieldSeparator = "|" }).PINOutput;

            // 041234FFFFFFFFFF xor 0000173900101001 (PAN digits 4-15)
            Assert.Equal(Ksn + "|041223C6FFEFEFFE|0", pin.PINData);
            // the PIN mode is read from the request body with the rest
            Assert.Equal(2, new StringContent("{\"PINMode\":2}", Encoding.UTF8, "application/json").ReadAsAsync<RequestPINRequest>().Result.PINMode);
        }

        [Fact]
        public void SignatureReturnsTheSignedBytes()
        {
            Pinpad("signature=0102A0FF");
            var signature = Host().RequestSignature(new RequestSignatureRequest { DeviceID = Pad, WaitTime = 2 }).SignatureOutput;

            Assert.Equal(0, signature.SignatureOperationStatus);
            Assert.Equal(new byte[] { 1, 2, 0xA0, 0xFF }, signature.SignatureData);
        }

        [Fact]
        public void SendCommandGetAnswersAtOnceAndSetWaitsForTheReport()
        {
            Pinpad();
            var get = Host().RequestSendCommand(new RequestSendCommandRequest { DeviceID = Pad, RequestType = RequestType.GET, Data = "0108" });
            var set = Host().RequestSendCommand(new RequestSendCommandRequest { DeviceID = Pad, RequestType = RequestType.SET, Data = "0102",
                WaitForReport = "0100", WaitTime = 1 });

            Assert.Equal("010008", get.Data);
            Assert.True(get.ResultStatus);
            Assert.Equal("010002", set.Data);
        }

        [Fact]
        public void SmartCardArqcThenTheIssuerApprovesOnceAndDeclinesOnce()
        {
            Pinpad();
            SmartCardTransactionOutput arqc = null;
            Assert.DoesNotContain("444F452F4A4F484E", Simulated.Logged(() => arqc = Host().RequestSmartCard(Chip()).TransactionOutput)); // no cardholder name
            Assert.Equal(SmartCardDataType.ARQC, arqc.DataType);
            Assert.Contains("9F0206000000001234", arqc.ARQCData);
            Assert.Equal(Ksn, arqc.KSN);
            Assert.Equal("42313233343536", arqc.DeviceSerialNumber);
            Assert.Equal("Visa", arqc.CardBrand);
            Assert.Equal("444F452F4A4F484E", arqc.CardHolderName);

            foreach (byte approval in new byte[] { 0, 1 })
            {
                if (approval == 1)
                {
                    Host().RequestSmartCard(Chip());
                }
                var batch = Host().RequestSendAcquirerResponse(new RequestSendAcquirerResponseRequest { DeviceID = Pad, WaitTime = 2, KSN = Ksn,
                    DeviceSerialNumber = "42313233343536", IssuerAuthenticationData = "1122334455667788", ApprovalStatus = approval }).TransactionOutput;
                Assert.Equal(approval == 0 ? PPSCRAEMVTransactionStatus.ACCEPT : PPSCRAEMVTransactionStatus.DECLINE, batch.TransactionStatus);
                Assert.EndsWith(approval == 0 ? "8A023030" : "8A023035", batch.BatchData);
                Assert.Equal(Ksn, batch.KSN);
            }
        }

        [Fact]
        public void SmartCardExKeepsArqcAndBatchApartAndNoStaleBatchAid()
        {
            Pinpad();
            var quick = Host().RequestSmartCardEx(Chip(true)).TransactionOutput;
            Assert.Equal(Ksn, quick[0].KSN);
            Assert.Equal(PPSCRAEMVTransactionStatus.ACCEPT, quick[1].TransactionStatus);
            Assert.Equal("A0000000031010", quick[1].ApplicationIdentifier);

            Pinpad("aid=A0000000041010", "pan=5413330089010434");
            var arqcOnly = Host().RequestSmartCardEx(Chip()).TransactionOutput;
            Assert.Contains("9F0607A0000000041010", arqcOnly[0].Data);
            Assert.Null(arqcOnly[1].RawData);
            Assert.Null(arqcOnly[1].ApplicationIdentifier);
        }

        [Fact]
        public void EMVTagsSetThenGetReadsTheTagBack()
        {
            Pinpad();
            var set = Host().RequestEMVTags(new RequestEMVTagsRequest { DeviceID = Pad, WaitTime = 1, RequestType = RequestType.SET, Data = "9F1A0208405F2A020840" });
            var get = Host().RequestEMVTags(new RequestEMVTagsRequest { DeviceID = Pad, WaitTime = 1, RequestType = RequestType.GET, Data = "5F2A00" });

            Assert.Equal(0, set.EMVTagOutput.EMVTagOperationStatus);
            Assert.Equal("5F2A020840", get.EMVTagOutput.EMVTagData);
        }

        [Fact]
        public void EndEMVSessionWithoutACardEndsIt()
        {
            Pinpad("state=00", "cardpresent=false");
            var end = Host().RequestEndEMVSession(new RequestEndEMVSessionRequest { DeviceID = Pad });

            Assert.True(end.ResultStatus);
            Assert.Equal("EMV Session ended, ready for next transaction.", end.ResultMessage);
            Assert.Equal("00", end.DeviceState);
        }

        [Fact]
        public void DeviceStatusReportsStateAndSeatedCard()
        {
            Pinpad("state=03", "cardpresent=true");
            var status = Host().RequestDeviceStatus(new RequestDeviceStatusRequest { DeviceID = Pad });

            Assert.Equal("03", status.DeviceState);
            Assert.True(status.CardPresent);
        }

        [Fact]
        public void ReleaseDeviceExClosesTheOpenDeviceAndReleaseDeviceThenDoesNothing()
        {
            Pinpad();
            Host().RequestSignature(new RequestSignatureRequest { DeviceID = Pad, WaitTime = 2 });
            string id;
            Assert.True(new MTPPSCRAService().getOpenedDeviceID(out id));

            Host().ReleaseDeviceEx(new ReleaseDeviceExRequest());
            Assert.False(new MTPPSCRAService().getOpenedDeviceID(out id));
            Assert.Null(Host().RequestOperationStatus().DeviceID);
            Host().ReleaseDevice();
        }
    }
}
