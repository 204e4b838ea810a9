using System;
using System.Linq;
using System.ServiceModel;
using System.Web.Http;
using System.Net.Http.Headers;
using System.Net.Http;
using NSwag.Annotations;

namespace SOLRILIO.WEBAPI
{
    /// <summary>
    /// Sits between the controller and BLL. It checks the required request fields and turns every
    /// failure of the request methods into FaultException&lt;MTPPSCRAException&gt;. The controller
    /// passes that fault's detail, message and code name on to the client.
    /// </summary>
    public class MTPPSCRAService
    {       
        /// <summary>
        /// Each MTPPSCRAService instance owns one BLL, and all of its methods go through it.
        /// </summary>
        private BLL m_BLL = new BLL();
        private MTPPSCRACommon m_MTPPSCRACommon = new MTPPSCRACommon();
        public MTPPSCRAService()
        {
            // Runs on every construction, so once for each controller instance and therefore once
            // per request.
            m_MTPPSCRACommon.debugMessage("MTPPSCRAService");
        }

        /// <summary>
        /// Gets OPened DeviceID
        /// </summary>
        /// <returns>true/false</returns>
        public Boolean getOpenedDeviceID(out string deviceId)
        {
            // There is no try here, so an exception from BLL reaches the caller unchanged instead
            // of as FaultException<MTPPSCRAException>. Both the bool and deviceId are BLL's
            // results as they come.
            return m_BLL.getOpenedDeviceID(out deviceId);
        }

        /// <summary>
        /// Checks whether the device exists
        /// </summary>
        /// <returns>true/false</returns>
        public Boolean IsDeviceExist(string deviceid)
        {
            // There is no try here either, so exceptions from BLL are not mapped to
            // FaultException<MTPPSCRAException>.
            return m_BLL.IsDeviceExist(deviceid);
        }

        /// <summary>
        /// Requests the current operation status
        /// </summary>
        /// <returns></returns>
        public RequestOperationStatusResponse RequestOperationStatus()
        {
            // build up the response object
            RequestOperationStatusResponse objRequestOperationStatusResponse = new RequestOperationStatusResponse();

            // Every failure of the BLL call leaves this method as
            // FaultException<MTPPSCRAException>. The catches run from most to least specific. An
            // MTPPSCRAFaultException keeps its message, code, AdditionalData and timestamp. Any
            // other FaultException keeps only its message and code. Anything else keeps its
            // message and gets code "101". The System.Exception catch must stay last, because C#
            // rejects a catch that an earlier one already covers.
            try
            {
                // call the BLL to get the operation status
                objRequestOperationStatusResponse = m_BLL.RequestOperationStatus();
            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException e)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();
                // AdditionalData and the timestamp are copied only on this path. The other two
                // catches send a detail with both left at their defaults.
                MTPPSCRAException.AdditionalData = e.AdditionalData;
                MTPPSCRAException.TransactionUTCTimestamp = e.TransactionUTCTimestamp;

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, e.Message, e.Code);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, fe.Message, fe.Code);
            }
            catch (System.Exception ex)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, ex.Message, new FaultCode(Convert.ToString(101)));
            }
            // return the valid response object
            return objRequestOperationStatusResponse;
        }

         /// <summary>
        /// Clears the display and requests the cardholder to swipe a card. It will terminate as soon as a card is swiped. It does not return the response until a card is successfully swiped or the request times out.
        /// </summary>
        /// <returns></returns>
        public RequestCardSwipeResponse RequestCardSwipe(RequestCardSwipeRequest RequestCardSwipeRequest)
        {
            // build up the response object
            RequestCardSwipeResponse objRequestCardSwipeResponse = new RequestCardSwipeResponse();

            // The null check throws inside the try, so its FaultException<MTPPSCRAException> is
            // caught by the FaultException catch below, not by the first one. It is rethrown with
            // a fresh detail, and the caller still sees "Invalid Parameter" with code "101".
            try
            {
                // check for a valid RequestCardSwipeRequestObject and throw an exception if it is invalid
                if (RequestCardSwipeRequest == null)
                {
                    // build up the generic MTSCRAException
                    MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                    // throw the exception back to the caller
                    throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, "Invalid Parameter", new FaultCode(Convert.ToString(101)));
                }

                // call the BLL
                objRequestCardSwipeResponse = m_BLL.RequestCardSwipe(RequestCardSwipeRequest);
            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException e)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();
                MTPPSCRAException.AdditionalData = e.AdditionalData;
                MTPPSCRAException.TransactionUTCTimestamp = e.TransactionUTCTimestamp;

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, e.Message, e.Code);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, fe.Message, fe.Code);
            }
            catch (System.Exception ex)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, ex.Message, new FaultCode(Convert.ToString(101)));
            }

            // return the valid response object
            return objRequestCardSwipeResponse;
        }

        /// <summary>
        /// Request that the cardholder manually enter the card number and expiration date rather than swipe the card. It will terminate as soon as the card data has been entered. It does not return the response until the card data is successfully entered or the request times out.
        /// </summary>
        /// <returns></returns>
        public RequestManualCardResponse RequestManualCard(RequestManualCardRequest RequestManualCardRequest)
        {
            // build up the response object
            RequestManualCardResponse objRequestManualCardResponse = new RequestManualCardResponse();

            // The mapping is the same as in RequestCardSwipe. A null request's fault is rewrapped
            // by the FaultException catch, keeping its message and code "101".
            try
            {
                // check for a valid RequestManualCardRequestObject and throw an exception if it is invalid
                if (RequestManualCardRequest == null)
                {
                    // build up the generic MTSCRAException
                    MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                    // throw the exception back to the caller
                    throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, "Invalid Parameter", new FaultCode(Convert.ToString(101)));
                }


                // call the BLL
                objRequestManualCardResponse = m_BLL.RequestManualCard(RequestManualCardRequest);



                
            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException e)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();
                MTPPSCRAException.AdditionalData = e.AdditionalData;
                MTPPSCRAException.TransactionUTCTimestamp = e.TransactionUTCTimestamp;

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, e.Message, e.Code);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, fe.Message, fe.Code);
            }
            catch (System.Exception ex)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, ex.Message, new FaultCode(Convert.ToString(101)));
            }

            // return the valid response object
            return objRequestManualCardResponse;
        }

        /// <summary>
        /// Displays the amount and prompt, then requests PIN entry. Terminates as soon as PIN has been entered.
        /// </summary>
        /// <returns></returns>
        public RequestPINResponse RequestPIN(RequestPINRequest RequestPINRequest)
        {
            // build up the response object
            RequestPINResponse objRequestPINResponse = new RequestPINResponse();

            // The mapping is the same as in RequestCardSwipe. A null request's fault is rewrapped
            // by the FaultException catch, keeping its message and code "101".
            try
            {
                // check for a valid RequestPINRequestObject and throw an exception if it is invalid
                if (RequestPINRequest == null)
                {
                    // build up the generic MTSCRAException
                    MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                    // throw the exception back to the caller
                    throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, "Invalid Parameter", new FaultCode(Convert.ToString(101)));
                }


                // call the BLL
                objRequestPINResponse = m_BLL.RequestPIN(RequestPINRequest);




                
            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException e)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();
                MTPPSCRAException.AdditionalData = e.AdditionalData;
                MTPPSCRAException.TransactionUTCTimestamp = e.TransactionUTCTimestamp;

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, e.Message, e.Code);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, fe.Message, fe.Code);
            }
            catch (System.Exception ex)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, ex.Message, new FaultCode(Convert.ToString(101)));
            }
            // return the valid response object
            return objRequestPINResponse;
        }

        /// <summary>
        /// Sends an APDU and gets the device response.
        /// </summary>
        /// <returns></returns>
        public RequestSendCommandResponse RequestSendCommand(RequestSendCommandRequest RequestSendCommandRequest)
        {
            // build up the response object
            RequestSendCommandResponse objRequestSendCommandResponse = new RequestSendCommandResponse();

            // The faults from both null checks below are thrown inside this try, so the
            // FaultException catch rewraps them.
            try
            {
                // check for a valid RequestSendCommandRequestObject and throw an exception if it is invalid
                if (RequestSendCommandRequest == null)
                {
                    // build up the generic MTSCRAException
                    MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                    // throw the exception back to the caller
                    throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, "Invalid Parameter", new FaultCode(Convert.ToString(101)));
                }

                // Only Data is checked among the request's fields; any other field is passed to
                // BLL as it comes. A null Data is rejected with "Invalid Data Parameter" and code
                // "101". That fault is rewrapped in the same way as the null-request fault above.
                if (RequestSendCommandRequest.Data == null)
                {
                    // build up the generic MTSCRAException
                    MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                    // throw the exception back to the caller
                    throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, "Invalid Data Parameter", new FaultCode(Convert.ToString(101)));
                }

                // call the BLL 
                objRequestSendCommandResponse = m_BLL.RequestSendCommand(RequestSendCommandRequest);


            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException e)
            {
                
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();
                MTPPSCRAException.AdditionalData = e.AdditionalData;
                MTPPSCRAException.TransactionUTCTimestamp = e.TransactionUTCTimestamp;

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, e.Message, e.Code);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, fe.Message, fe.Code);
            }
            catch (System.Exception ex)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, ex.Message, new FaultCode(Convert.ToString(101)));
            }

            // return the valid response object
            return objRequestSendCommandResponse;
        }

        /// <summary>
        /// Ends the current EMV session on the device.
        /// </summary>
        /// <returns></returns>
        public RequestEndEMVSessionResponse RequestEndEMVSession(RequestEndEMVSessionRequest DeviceRequest)
        {
            // build up the response object
            RequestEndEMVSessionResponse objRequestEndEMVSessionResponse = new RequestEndEMVSessionResponse();

            // There is no null check here, so a null DeviceRequest is handed to BLL as is.
            // Whatever BLL throws for it is mapped by the catches below.
            try
            {
                // call the BLL
                objRequestEndEMVSessionResponse = m_BLL.RequestEndEMVSession(DeviceRequest);
            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException e)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();
                MTPPSCRAException.AdditionalData = e.AdditionalData;
                MTPPSCRAException.TransactionUTCTimestamp = e.TransactionUTCTimestamp;

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, e.Message, e.Code);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, fe.Message, fe.Code);
            }
            catch (System.Exception ex)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, ex.Message, new FaultCode(Convert.ToString(101)));
            }

            // return the valid response object
            return objRequestEndEMVSessionResponse;
        }

        /// <summary>
        /// Returns device idle status
        /// </summary>
        /// <returns></returns>
        public RequestDeviceStatusResponse RequestDeviceStatus(RequestDeviceStatusRequest DeviceRequest)
        {
            // build up the response object
            RequestDeviceStatusResponse objDeviceStatusResponse = new RequestDeviceStatusResponse();

            // A null DeviceRequest reaches BLL unchecked, and any failure is mapped by the catches
            // below.
            try
            {
                 // call the BLL to get the device status
                objDeviceStatusResponse = m_BLL.GetDeviceStatus(DeviceRequest);
            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException e)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();
                MTPPSCRAException.AdditionalData = e.AdditionalData;
                MTPPSCRAException.TransactionUTCTimestamp = e.TransactionUTCTimestamp;

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, e.Message, e.Code);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, fe.Message, fe.Code);
            }
            catch (System.Exception ex)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, ex.Message, new FaultCode(Convert.ToString(101)));
            }
            // return the valid response object
            return objDeviceStatusResponse;
        }

        /// <summary>
        /// Release the connection with a device held by a SecureDevice. This function is normally called after a device has returned a Close Event.
        /// </summary>
        /// <returns></returns>
        public void ReleaseDevice(ReleaseDeviceExRequest ReleaseDeviceExRequest)
        {
            // This method returns nothing, so a fault is the only outcome the caller can observe.
            // A null request reaches BLL unchecked.
            try
            {
                // call the BLL to release the device
                m_BLL.ReleaseDevice(ReleaseDeviceExRequest);
            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException e)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();
                MTPPSCRAException.AdditionalData = e.AdditionalData;
                MTPPSCRAException.TransactionUTCTimestamp = e.TransactionUTCTimestamp;

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, e.Message, e.Code);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, fe.Message, fe.Code);
            }
            catch (System.Exception ex)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, ex.Message, new FaultCode(Convert.ToString(101)));
            }
        }

        /// <summary>
        /// Sends command to read ICC for application information
        /// </summary>
        /// <returns></returns>
        public RequestSmartCardResponse RequestSmartCard(RequestSmartCardRequest RequestSmartCardRequest)
        {
            // build up the response object
            RequestSmartCardResponse objRequestSmartCardResponse = new RequestSmartCardResponse();

            // The mapping is the same as in RequestCardSwipe. A null request's fault is rewrapped
            // by the FaultException catch, keeping its message and code "101".
            try
            {
                // check for a valid RequestSmartCardRequestObject and throw an exception if it is invalid
                if (RequestSmartCardRequest == null)
                {
                    // build up the generic MTSCRAException
                    MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                    // throw the exception back to the caller
                    throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, "Invalid Parameter", new FaultCode(Convert.ToString(101)));
                }


                // call the BLL
                objRequestSmartCardResponse = m_BLL.RequestSmartCard(RequestSmartCardRequest);
            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException e)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();
                MTPPSCRAException.AdditionalData = e.AdditionalData;
                MTPPSCRAException.TransactionUTCTimestamp = e.TransactionUTCTimestamp;

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, e.Message, e.Code);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, fe.Message, fe.Code);
            }
            catch (System.Exception ex)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, ex.Message, new FaultCode(Convert.ToString(101)));
            }

            // return the valid response object
            return objRequestSmartCardResponse;
        }
        /// <summary>
        /// This takes the same request type as RequestSmartCard and differs only in the BLL method
        /// called and the response type. The null check and the fault mapping are the same.
        /// </summary>
        public RequestSmartCardExResponse RequestSmartCardEx(RequestSmartCardRequest RequestSmartCardRequest)
        {
            // build up the response object
            RequestSmartCardExResponse objRequestSmartCardExResponse = new RequestSmartCardExResponse();

            try
            {
                // check for a valid RequestSmartCardRequestObject and throw an exception if it is invalid
                if (RequestSmartCardRequest == null)
                {
                    // build up the generic MTSCRAException
                    MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                    // throw the exception back to the caller
                    throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, "Invalid Parameter", new FaultCode(Convert.ToString(101)));
                }


                // call the BLL
                objRequestSmartCardExResponse = m_BLL.RequestSmartCardEx(RequestSmartCardRequest);
            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException e)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();
                MTPPSCRAException.AdditionalData = e.AdditionalData;
                MTPPSCRAException.TransactionUTCTimestamp = e.TransactionUTCTimestamp;

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, e.Message, e.Code);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, fe.Message, fe.Code);
            }
            catch (System.Exception ex)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, ex.Message, new FaultCode(Convert.ToString(101)));
            }

            // return the valid response object
            return objRequestSmartCardExResponse;
        }

        /// <summary>
        /// When the Acquirer has returned an authorization response from the ARQC, this message is sent to the device
        /// </summary>
        /// <returns></returns>
        public RequestSendAcquirerResponseResponse RequestSendAcquirerResponse(RequestSendAcquirerResponseRequest RequestSendAcquirerResponseRequest)
        {
            // build up the response object
            RequestSendAcquirerResponseResponse objRequestSendAcquirerResponseResponse = new RequestSendAcquirerResponseResponse();

            // The faults from both null checks below are thrown inside this try, so the
            // FaultException catch rewraps them with their message and code kept.
            try
            {
                // check for a valid RequestSendAcquirerResponseRequestObject and throw an exception if it is invalid
                if (RequestSendAcquirerResponseRequest == null)
                {
                    // build up the generic MTSCRAException
                    MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                    // throw the exception back to the caller
                    throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, "Invalid Parameter", new FaultCode(Convert.ToString(101)));
                }

                // IssuerAuthenticationData must be present. No other field of the request is
                // checked here; the rest go to BLL as they come.
                if (RequestSendAcquirerResponseRequest.IssuerAuthenticationData == null)
                {
                    // build up the generic MTSCRAException
                    MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                    // throw the exception back to the caller
                    throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, "Invalid IssuerAuthenticationData Parameter", new FaultCode(Convert.ToString(101)));
                }

                // call the BLL
                objRequestSendAcquirerResponseResponse = m_BLL.RequestSendAcquirerResponse(RequestSendAcquirerResponseRequest);
            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException e)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();
                MTPPSCRAException.AdditionalData = e.AdditionalData;
                MTPPSCRAException.TransactionUTCTimestamp = e.TransactionUTCTimestamp;

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, e.Message, e.Code);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, fe.Message, fe.Code);
            }
            catch (System.Exception ex)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, ex.Message, new FaultCode(Convert.ToString(101)));
            }

            // return the valid response object
            return objRequestSendAcquirerResponseResponse;
        }

        /// <summary>
        /// Request that the cardholder to sign. Terminates as soon as a signature has been entered.
        /// </summary>
        /// <returns></returns>
        public RequestSignatureResponse RequestSignature(RequestSignatureRequest RequestSignatureRequest)
        {
            // build up the response object
            RequestSignatureResponse objRequestSignatureResponse = new RequestSignatureResponse();

            // The mapping is the same as in RequestCardSwipe. A null request's fault is rewrapped
            // by the FaultException catch, keeping its message and code "101".
            try
            {
                // check for a valid RequestSignatureRequestObject and throw an exception if it is invalid
                if (RequestSignatureRequest == null)
                {
                    // build up the generic MTSCRAException
                    MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                    // throw the exception back to the caller
                    throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, "Invalid Parameter", new FaultCode(Convert.ToString(101)));
                }


                // call the BLL
                objRequestSignatureResponse = m_BLL.RequestSignature(RequestSignatureRequest);


            }
     
            catch (MTPPSCRACommon.MTPPSCRAFaultException e)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();
                MTPPSCRAException.AdditionalData = e.AdditionalData;
                MTPPSCRAException.TransactionUTCTimestamp = e.TransactionUTCTimestamp;

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, e.Message, e.Code);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, fe.Message, fe.Code);
            }
            catch (System.Exception ex)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, ex.Message, new FaultCode(Convert.ToString(101)));
            }

            // return the valid response object
            return objRequestSignatureResponse;
        }

        public RequestEMVTagsResponse RequestEMVTags(RequestEMVTagsRequest RequestEMVTagsRequest)
        {

            RequestEMVTagsResponse objRequestEMVTagsResponse = new RequestEMVTagsResponse();
            

            // These checks sit outside the try, so their faults reach the caller as thrown and
            // never pass through the catches below. Their messages differ from the other methods
            // ("Invalid Request Object", "Invalid Data Request Object"), but the code is still
            // "101".
            if (RequestEMVTagsRequest == null)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, "Invalid Request Object", new FaultCode(Convert.ToString(101)));
            }
            
            if (RequestEMVTagsRequest.Data == null)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, "Invalid Data Request Object", new FaultCode(Convert.ToString(101)));
            }

            // Only the BLL call is guarded here. The two checks above throw straight to the
            // caller.
            try
            {
                
                // call the BLL
                objRequestEMVTagsResponse = m_BLL.RequestEMVTags(RequestEMVTagsRequest);

            }
            catch (MTPPSCRACommon.MTPPSCRAFaultException e)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();
                MTPPSCRAException.AdditionalData = e.AdditionalData;
                MTPPSCRAException.TransactionUTCTimestamp = e.TransactionUTCTimestamp;

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, e.Message, e.Code);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, fe.Message, fe.Code);
            }
            catch (System.Exception ex)
            {
                // build up the generic MTSCRAException
                MTPPSCRAException MTPPSCRAException = new MTPPSCRAException();

                // throw the exception back to the caller
                throw new System.ServiceModel.FaultException<MTPPSCRAException>(MTPPSCRAException, ex.Message, new FaultCode(Convert.ToString(101)));
            }

            // return the valid response object
            return objRequestEMVTagsResponse;

        }
        
      
    }
}

namespace SOLRILIO.WEBAPI.Controllers
{
    using System.Net;

    /// <summary>
    /// Web API of the PPSCRA service: each action takes its request as JSON body and hands it on to MTPPSCRAService
    /// </summary>
    public class SOLRILIOController : ApiController
    {
        /// <summary>
        /// The field initializer runs for each controller instance, and Web API creates a
        /// controller per request. So every request builds its own MTPPSCRAService and BLL, and
        /// nothing held in these fields lasts past one request.
        /// </summary>
        private MTPPSCRAService m_MTPPSCRAService = new MTPPSCRAService();

        /// <summary>
        /// Runs a service call; a fault of the service becomes an error response carrying the fault's code, message and detail
        /// </summary>
        private T Call<T>(Func<T> serviceCall)
        {
            // Only FaultException<MTPPSCRAException> is mapped here. Any other exception passes
            // through unchanged and is left to Web API's default error handling.
            try
            {
                return serviceCall();
            }
            catch (FaultException<MTPPSCRAException> fe)
            {
                // The client gets the fault's text as Message, the fault code's name as Code and
                // the MTPPSCRAException as Detail. For example, a null request body makes the
                // service throw "Invalid Parameter" with code 101. The body then reads Message
                // "Invalid Parameter", Code "101", and a Detail whose AdditionalData is left
                // unset.
                HttpError error = new HttpError(fe.Message) { { "Code", fe.Code.Name }, { "Detail", fe.Detail } };
                // Every service fault becomes a 500, including bad input, so clients tell the
                // cases apart by Code and Message rather than by status. Throwing
                // HttpResponseException ends the action with this response instead of a return
                // value.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, error));
            }
        }

        /// <summary>
        /// Returns the current operation status
        /// </summary>
        public RequestOperationStatusResponse RequestOperationStatus()
        {
            // The lambda defers the service call so that it runs inside Call's try. Calling the
            // service directly here would let its fault escape without being mapped.
            return Call(() => m_MTPPSCRAService.RequestOperationStatus());
        }

        /// <summary>
        /// Requests the cardholder to swipe a card
        /// </summary>
        public RequestCardSwipeResponse RequestCardSwipe(RequestCardSwipeRequest request)
        {
            // When the body is missing or cannot be bound, request is null. The service then
            // answers with "Invalid Parameter" and code "101", which Call turns into a 500.
            return Call(() => m_MTPPSCRAService.RequestCardSwipe(request));
        }

        /// <summary>
        /// Requests the cardholder to enter the card data manually
        /// </summary>
        public RequestManualCardResponse RequestManualCard(RequestManualCardRequest request)
        {
            return Call(() => m_MTPPSCRAService.RequestManualCard(request));
        }

        /// <summary>
        /// Requests the cardholder to enter the PIN
        /// </summary>
        public RequestPINResponse RequestPIN(RequestPINRequest request)
        {
            return Call(() => m_MTPPSCRAService.RequestPIN(request));
        }

        /// <summary>
        /// Requests the cardholder to sign
        /// </summary>
        public RequestSignatureResponse RequestSignature(RequestSignatureRequest request)
        {
            return Call(() => m_MTPPSCRAService.RequestSignature(request));
        }

        /// <summary>
        /// Sends a command to the device and returns its response
        /// </summary>
        public RequestSendCommandResponse RequestSendCommand(RequestSendCommandRequest request)
        {
            return Call(() => m_MTPPSCRAService.RequestSendCommand(request));
        }

        /// <summary>
        /// Starts an EMV transaction on an inserted or tapped card
        /// </summary>
        public RequestSmartCardResponse RequestSmartCard(RequestSmartCardRequest request)
        {
            return Call(() => m_MTPPSCRAService.RequestSmartCard(request));
        }

        /// <summary>
        /// Starts an EMV transaction on an inserted or tapped card, with the ARQC and batch data apart
        /// </summary>
        public RequestSmartCardExResponse RequestSmartCardEx(RequestSmartCardRequest request)
        {
            // This uses the same request type as RequestSmartCard, so a body that binds for one
            // action binds for the other.
            return Call(() => m_MTPPSCRAService.RequestSmartCardEx(request));
        }

        /// <summary>
        /// Sends the acquirer's authorization response (ARPC) to the device
        /// </summary>
        public RequestSendAcquirerResponseResponse RequestSendAcquirerResponse(RequestSendAcquirerResponseRequest request)
        {
            return Call(() => m_MTPPSCRAService.RequestSendAcquirerResponse(request));
        }

        /// <summary>
        /// Reads or writes EMV tags
        /// </summary>
        public RequestEMVTagsResponse RequestEMVTags(RequestEMVTagsRequest request)
        {
            return Call(() => m_MTPPSCRAService.RequestEMVTags(request));
        }

        /// <summary>
        /// Ends the current EMV session
        /// </summary>
        public RequestEndEMVSessionResponse RequestEndEMVSession(RequestEndEMVSessionRequest request)
        {
            return Call(() => m_MTPPSCRAService.RequestEndEMVSession(request));
        }

        /// <summary>
        /// Returns the device status
        /// </summary>
        public RequestDeviceStatusResponse RequestDeviceStatus(RequestDeviceStatusRequest request)
        {
            return Call(() => m_MTPPSCRAService.RequestDeviceStatus(request));
        }

        /// <summary>
        /// Releases the device and ends the session with it
        /// </summary>
        public void ReleaseDeviceEx(ReleaseDeviceExRequest request)
        {
            // The lambda returns true only to fit Func<T>, and the value is discarded. Going
            // through Call means this action's faults are mapped like the others.
            Call(() => { m_MTPPSCRAService.ReleaseDevice(request); return true; });
        }

        /// <summary>
        /// Releases the device with the default options
        /// </summary>
        public void ReleaseDevice()
        {
            // This goes through ReleaseDeviceEx so a fault is still mapped. The request carries
            // only the values its parameterless constructor sets.
            ReleaseDeviceEx(new ReleaseDeviceExRequest());
        }
    }
}
