/*
 * Checks the rules under the solriliohost actions: BCD packing of amounts, the ARPC byte layout,
 * how a cancelled or timed-out prompt comes back, which fault code each bad request raises, and
 * that a refused command leaves the device usable. Most tests first give the simulated device its
 * behaviour with Pinpad and then call Host(). Fault unwraps the HttpResponseException an action
 * throws into "code message" text, so each fault is compared as one string.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using SOLRILIO.WEBAPI;
using Xunit;
using static MTUSDK.Tests.SolrilioActionTests;
using static SOLRILIO.WEBAPI.MTPPSCRACommon;

namespace MTUSDK.Tests
{
    /// <summary>
    /// Rules and error paths that the api/solriliohost actions rest on
    /// </summary>
    public class SolrilioRuleTests
    {
        /// <summary>
        /// One instance serves every test for hex conversion and amount packing.
        /// </summary>
        private static readonly MTPPSCRACommon Common = new MTPPSCRACommon();

        /// <summary>The fault that reaches the caller, as "code message"</summary>
        private static string Fault(Action call)
        {
            // The thrown response must carry ObjectContent holding an HttpError; its "Code" entry
            // is the numeric fault code and Message is the text, e.g. "101" and "Invalid
            // Parameter".
            var error = (HttpError)((ObjectContent)Assert.Throws<HttpResponseException>(call).Response.Content).Value;
            return error["Code"] + " " + error.Message;
        }

        [Fact]
        public void AmountsArePackedAsRightAlignedBcdOfTwelveDigits()
        {
            byte[] data = new byte[8];
            // Offset 2 means the six packed bytes fill data[2..7]: "1234" is left-padded to
            // 000000001234, two digits per byte, giving 00 00 00 00 12 34 there while data[0..1]
            // stay zero.
            Assert.True(Common.stringTo6Bytes(2, "1234", ref data));
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0x12, 0x34 }, data);
            Assert.True(Common.stringTo6Bytes(0, "987654321098", ref data));
            Assert.Equal("987654321098", Common.byteToHex(data).Substring(0, 12));
            // Thirteen digits cannot fit six bytes and a sign is not a digit, so both return
            // false.
            Assert.False(Common.stringTo6Bytes(0, "1234567890123", ref data));
            Assert.False(Common.stringTo6Bytes(0, "-1", ref data));

            // an amount's scale is two decimals, however the client wrote it
            Pinpad();
            // 25m is scaled to 2500 and 7.5m to 750, each written as six BCD bytes after the EMV
            // amount tags 9F02 and 9F03 with length 06.
            string arqc = Host().RequestSmartCard(new RequestSmartCardRequest { DeviceID = Pad, ConfirmationWaitTime = 2, Amount = 25m,
                CashBack = 7.5m }).TransactionOutput.ARQCData;
            Assert.Contains("9F0206000000002500", arqc);
            Assert.Contains("9F0306000000000750", arqc);
        }

        [Fact]
        public void ArpcCarriesTheIssuerAnswerInsideF9AndIsPaddedToBlocksPlusMac()
        {
            var builder = new MTAcquireResponseCodeManager();
            // With the fourth argument true and status 0, the KSN, the second argument and the
            // ARPC are wrapped in an F9 container, spelled out on the next line.
            byte[] arpc = builder.ConstructARPCFromIssuerRespData(Common.hexToByteArray(Ksn), Common.hexToByteArray("42313233343536"), true, 0,
                Common.hexToByteArray("1122334455667788"), null, null);
            // F9 length 2B is 43 bytes: 14 for DFDF54 with the KSN, 11 for DFDF25, and 18 for the
            // FA template holding 8A and 91.
            string container = "F92B" + "DFDF540A" + Ksn + "DFDF250742313233343536" + "FA10700E" + "8A023030" + "91081122334455667788";

            // Two length bytes plus the 45-byte container make 47; the expected 52 is 47 rounded
            // up to a multiple of eight (48) plus four, hence five zero bytes at the end.
            Assert.Equal("002D" + container + new string('0', 2 * (52 - 47)), Common.byteToHex(arpc));
            // With the fourth argument false there is no header or container: status 1 gives
            // 8A023035, the sixth argument is wrapped in tag 71, and the empty seventh adds
            // nothing.
            Assert.Equal("8A023035" + "7102AABB", Common.byteToHex(builder.ConstructARPCFromIssuerRespData(null, null, false, 1, null,
                new byte[] { 0xAA, 0xBB }, new byte[0])));
        }

        [Fact]
        public void BatchStatusOfACancelledOrTimedOutAmountConfirmationIsMapped()
        {
            Pinpad("action=cancel");
            var cancelled = Host().RequestSmartCard(Chip()).TransactionOutput;
            Assert.Equal(SmartCardDataType.BATCH, cancelled.DataType);
            Assert.Equal(PPSCRAEMVTransactionStatus.CONFIRM_AMOUNT_CANCEL, cancelled.TransactionStatus);
            // The batch is only the 0005 length prefix and one five-byte DFDF1A item.
            Assert.Equal("0005DFDF1A0113", cancelled.BatchData);

            Pinpad("action=timeout");
            // The Ex form returns two outputs; after a timed-out confirmation the first has no
            // data and the second carries the status.
            var timedOut = Host().RequestSmartCardEx(Chip()).TransactionOutput;
            Assert.Null(timedOut[0].Data);
            Assert.Equal(PPSCRAEMVTransactionStatus.CONFIRM_AMOUNT_TIMEOUT, timedOut[1].TransactionStatus);
        }

        [Fact]
        public void CancellingOrLettingThePromptTimeOutComesBackAsTheDeviceStatus()
        {
            Pinpad("action=cancel", "track2=;4111111111111111=2512101?");
            var swipe = Host().RequestCardSwipe(new RequestCardSwipeRequest { DeviceID = Pad, WaitTime = 1 }).CardSwipeOutput;
            // Cancel reports status 1 and an empty Track2 even though track2 is configured; the
            // PIN data carries the same status as its third comma-separated field.
            Assert.Equal(1, swipe.CardOperationStatus);
            Assert.Equal("", swipe.Track2);
            Assert.Equal(",,1", Host().RequestPIN(new RequestPINRequest { DeviceID = Pad, WaitTime = 1 }).PINOutput.PINData);

            Pinpad("action=timeout", "manual.pan=5454545454545454");
            // Timeout is status 2 for both manual entry and signature, and no signature bytes come
            // back.
            Assert.Equal(2, Host().RequestManualCard(new RequestManualCardRequest { DeviceID = Pad, WaitTime = 1 }).CardManualOutput.CardOperationStatus);
            var signature = Host().RequestSignature(new RequestSignatureRequest { DeviceID = Pad, WaitTime = 1 }).SignatureOutput;
            Assert.Equal(2, signature.SignatureOperationStatus);
            Assert.Null(signature.SignatureData);
        }

        [Fact]
        public async Task FaultsReachTheCallerWithTheCodeThatRaisedThem()
        {
            // The 2000 ms delay keeps the later background swipe running long enough for the busy
            // check.
            Pinpad("delay=2000");
            // Code 101 covers a null request, a missing Data and missing issuer authentication
            // data; the text names the part that was bad.
            Assert.Equal("101 Invalid Parameter", Fault(() => Host().RequestCardSwipe(null)));
            Assert.Equal("101 Invalid Request Object", Fault(() => Host().RequestEMVTags(null)));
            Assert.Equal("101 Invalid Data Parameter", Fault(() => Host().RequestSendCommand(new RequestSendCommandRequest { DeviceID = Pad })));
            Assert.Equal("101 Invalid IssuerAuthenticationData Parameter", Fault(() => Host().RequestSendAcquirerResponse(
                new RequestSendAcquirerResponseRequest { DeviceID = Pad, KSN = Ksn })));
            Assert.Equal("104 Device Open Failed", Fault(() => Host().RequestPIN(new RequestPINRequest { DeviceID = "USB://PP99", WaitTime = 1 })));
            Assert.Equal("104 Device Open Failed", Fault(() => Host().RequestEMVTags(new RequestEMVTagsRequest { DeviceID = "USB://PP99", RequestType = RequestType.GET, Data = "5F2A00" })));
            Assert.Equal("105 Invalid Amount", Fault(() => Host().RequestSmartCard(new RequestSmartCardRequest { DeviceID = Pad, Amount = -1 })));

            var swipe = Task.Run(() => Host().RequestCardSwipe(new RequestCardSwipeRequest { DeviceID = Pad, WaitTime = 4 }));
            // Polls every 20 ms until the host reports BUSY, and also stops if the swipe has
            // already finished so the loop cannot run forever.
            while (Host().RequestOperationStatus().OperationStatus != OperationStatus.BUSY && !swipe.IsCompleted)
            {
                await Task.Delay(20);
            }
            // While the first swipe holds the device, a second request for the same device fails
            // with 102 and names the device.
            Assert.Equal("102 Busy With Device[" + Pad + "]", Fault(() => Host().RequestSignature(new RequestSignatureRequest { DeviceID = Pad })));
            // Awaiting lets the swipe end before the test returns, so its hold on the device does
            // not reach the next test.
            await swipe;
        }

        [Fact]
        public void CommandRefusedForASeatedCardLeavesTheDeviceFreeForTheNextRequest()
        {
            // State 03 with a card seated makes the host refuse the raw command without raising a
            // fault.
            Pinpad("state=03", "cardpresent=true");
            var get = new RequestSendCommandRequest { DeviceID = Pad, RequestType = RequestType.GET, Data = "0108" };
            var refused = Host().RequestSendCommand(get);
            Assert.False(refused.ResultStatus);
            Assert.Equal("EMV Session active with ICC Card seated.", refused.ResultMessage);
            // Ending the EMV session in that state returns the same refusal text.
            Assert.Equal(refused.ResultMessage, Host().RequestEndEMVSession(new RequestEndEMVSessionRequest { DeviceID = Pad }).ResultMessage);

            Pinpad("state=00", "cardpresent=false");
            // With state and card cleared, the same request goes through and returns the
            // acknowledgement, so the refusal did not leave the device held.
            Assert.Equal("010008", Host().RequestSendCommand(get).Data);
        }
    }
}
