/*
 * Exchanges collaboration messages with a relay over HTTP instead of a stream. The constructor
 * records the server clock offset and starts two loops that run until Terminate. SendingTask
 * drains the inherited sending queue in batches and hands each batch to SendImmediate, which
 * frames every message, Base64-encodes it and PUTs the batch. ReceivingTask keeps POSTing a cursor
 * time to the list URI, decodes the returned frames through ConvertBase64ToMessage in parallel
 * jobs and raises OnReceiveMsg for each. The loops share _isTerminated, the sending queue and the
 * cursor _lastMsgDateTimeReceived.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using PriviNex.Studio.Common.Runtime.MessageSerialization;
using Cysharp.Threading.Tasks;
using Script.Collaboration.RelayServiceRequest;
using Script.Collaboration.RelayServiceResponse;
using Studio.Application.Services.DataManagement;
using Newtonsoft.Json;
using UnityEngine;
using Task = System.Threading.Tasks.Task;

public class CollaborationWebClientHandler : CollaborationClientHandler
{
    private string _listMsgsUri;
    private string _publishMsgsUri;
    /// <summary>
    /// Cursor sent with every list request; starts at client UTC now and then moves to the
    /// timestamp of the last message in each received batch.
    /// </summary>
    private DateTime _lastMsgDateTimeReceived;
    /// <summary>
    /// Server time minus client UTC at construction; e.g. server 12:00:00.300 against client
    /// 12:00:00.000 gives +300 ms, later added to local now when stamping received messages.
    /// </summary>
    private TimeSpan _serverClientDiff;

    public CollaborationWebClientHandler(string putActionUri, string listHostActionsUri, DateTime serverDateTime) : base(putActionUri)
    {
        _publishMsgsUri = putActionUri;
        _listMsgsUri = listHostActionsUri;
        _lastMsgDateTimeReceived = DateTime.UtcNow;
        _serverClientDiff = serverDateTime - _lastMsgDateTimeReceived;
        
        // Created before ReceivingTask starts because its first list request already passes this
        // token.
        _receivingTimerTokenSource = new CancellationTokenSource();
        
        // Neither loop is awaited; both keep running until Terminate sets _isTerminated.
        ReceivingTask();
        SendingTask();
    }

    /// <summary>
    /// Declared with new, so it hides the base method: a call through a CollaborationClientHandler
    /// reference reaches the base version. Returns true once a PUT succeeds, false after three
    /// failed PUTs; an empty list yields one frame and returns true without a request.
    /// </summary>
    async new public UniTask<bool> SendImmediate(List<Collaboration_MessageA> msgList)
    {
        if (msgList.Count == 0)
        {
            await UniTask.Yield();
            return true;
        }

        var msgSseList = new List<PutActionRequest.MsgSse>();
        foreach(var msg in msgList)
        {
            // Stamps the local collaborator id on the caller's message object itself.
            if (msg.initiatorId == null)
            {
                msg.initiatorId = CollaborationManager.current.myId;
            }

            int payloadLen;
            
            // Framing is tried up to three times; if all three throw, the message is left out and
            // the rest of the batch is still sent.
            for (int attempt = 0; attempt < 3; attempt++)
            {
                try
                {
                    var msgBytes = Collaboration_MessageA.toBytes(msg);
                    payloadLen = msgBytes.Length;
                    // Big-endian length in the inherited four-byte buffer, reused for each
                    // message; e.g. 300 bytes gives 00 00 01 2C.
                    _payloadLength[0] = (byte)(payloadLen >> 24 & 0xFF);
                    _payloadLength[1] = (byte)(payloadLen >> 16 & 0xFF);
                    _payloadLength[2] = (byte)(payloadLen >> 8 & 0xFF);
                    _payloadLength[3] = (byte)(payloadLen & 0xFF);
                    // Frame layout is start marker, length, payload, end marker;
                    // ConvertBase64ToMessage checks this layout on receipt.
                    byte[] sseArray = new byte[msgBytes.Length + _startBytes.Length + _endBytes.Length + _payloadLength.Length];
                    System.Buffer.BlockCopy(_startBytes, 0, sseArray, 0 , _startBytes.Length);
                    System.Buffer.BlockCopy(_payloadLength, 0, sseArray, _startBytes.Length, _payloadLength.Length);
                    System.Buffer.BlockCopy(msgBytes, 0, sseArray, _startBytes.Length + _payloadLength.Length, msgBytes.Length);
                    System.Buffer.BlockCopy(_endBytes, 0, sseArray, _startBytes.Length + msgBytes.Length + _payloadLength.Length, _endBytes.Length);
                    var action = new PutActionRequest.MsgSse
                    {
                        MsgId = msg.timestamp.ToString(),
                        MsgSequence = Convert.ToBase64String(sseArray)
                    };

                    msgSseList.Add(action);
                    break;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    await UniTask.Yield();
                }
            }
        }

        var putActionBody = new PutActionRequest
        {
            Messages = msgSseList
        };

        // A PUT whose result did not succeed is retried at once; one that throws yields a frame
        // first.
        for (int attempt = 0; attempt < 3; attempt++)
        {
            try
            {
                var putActionRequestString = JsonConvert.SerializeObject(putActionBody);
                var httpResult = await NativeWebRequest.PutAsync(_publishMsgsUri, putActionRequestString);
                if (httpResult.requestSucceeded) return true;
            }
            catch (Exception)
            {
                await UniTask.Yield();
            }
        }

        return false;
    }

    private CancellationTokenSource _receivingTimerTokenSource;

    /// <summary>
    /// Unlike the TCP loop, after a failed send this waits 50 ms and then retries the pending batch.
    /// </summary>
    async protected new UniTask SendingTask()
    {
        // Cleared only after a successful send, so a failed batch is resent together with messages
        // dequeued later.
        var msgList = new List<Collaboration_MessageA>();
        var sendSuccess = true;
        while (!_isTerminated)
        {
            // Waits 50 ms after a failure or when there is nothing to send; resetting sendSuccess
            // makes the next pass try again.
            if (!sendSuccess || (msgList.Count == 0 && _sendingQueue.Count == 0))
            {
                await Task.Delay(50);
                sendSuccess = true;
                continue;
            }
            
            int count = 0;
            // ++count < 100 allows at most 99 dequeues per pass; e.g. 250 queued messages go out
            // as 99, 99 and 52 if each send succeeds.
            while (_sendingQueue.Count > 0 && ++count < 100)
            {
                lock (this)
                {
                    msgList.Add(_sendingQueue.Dequeue());
                }
            }

            sendSuccess = await SendImmediate(msgList);
            if (sendSuccess)
            {
                msgList.Clear();
                _sendFailCount = 0;
            }
            else
            {
                _sendFailCount++;
                // Raised on every failure from the eleventh in a row onward; one success resets
                // the count.
                if (_sendFailCount > 10)
                {
                    OnFailToSendMsg?.Invoke(this);
                }
            }
        }
    }

    async protected new UniTask ReceivingTask()
    {
        while (!_isTerminated)
        {
            try
            {
                OnReceiveActionRequest.MsgSse[] receivedMsgs;
                // An empty reply sends the same cursor again at once, so this loop returns only
                // with at least one message.
                do
                {
                    // This request replaces the "normal" receiving process (Stream.ReadAsync()).
                    var listActionsRequest = new ListHostActionRequest
                    {
                        cursorDateTime = _lastMsgDateTimeReceived,
                    };
                    var listActionsRequestString = JsonConvert.SerializeObject(listActionsRequest);
                    
                    var httpResult = await NativeWebRequest.PostAsync(_listMsgsUri, listActionsRequestString, null, "application/json", null, -1, _receivingTimerTokenSource.Token);
                    var listActionsResponse = JsonConvert.DeserializeObject<OnReceiveActionRequest>(httpResult.returnValue);
                    receivedMsgs = listActionsResponse.MsgsSse;
                } while (receivedMsgs.Length == 0);

                // Splits the messages into up to 20 slices of ceil(Length / 20) each, so every
                // message is handled; with 45, slices of 3 cover all 45.
                for(int i = 0; i < 20; i ++)
                {
                    // Copied so each lambda captures its own slice number; a for loop's i is one
                    // variable shared by all iterations.
                    int slice = i;
                    // E.g. 5 messages give sliceLen 1: slices 0 to 4 take one message each and
                    // slices 5 to 19 stop at once.
                    int sliceLen = (receivedMsgs.Length + 19) / 20;
                    // The jobs are not awaited, so OnReceiveMsg runs on thread-pool threads,
                    // concurrently and in no fixed order, possibly after the cursor has moved.
                    Task.Run(() => {
                        int count = 0;
                        while(count < sliceLen)
                        {
                            int index = slice * sliceLen + count;
                            if(index >= receivedMsgs.Length)
                            {
                                break;
                            }
                            // Any exception while decoding or stamping one message is logged and
                            // only that message is skipped.
                            try
                            {
                                Collaboration_MessageA msg = ConvertBase64ToMessage(receivedMsgs[index].MsgSequence);
                                var serverDateTime = DateTime.Parse(receivedMsgs[index].MsgTimestamp);
                                  // The server DateTime is displaced some ms from the real DateTime.
                                var nowDateTime = DateTime.UtcNow + _serverClientDiff;
                                // Replaces the sender's timestamp with local now shifted by
                                // _serverClientDiff, an estimate of server time on arrival.
                                msg.timestamp = nowDateTime.Ticks; 
                                OnReceiveMsg(new Collaboration_MessageW(this, msg));
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                            }
                            count++;
                        }
                    });
                }

                _lastMsgDateTimeReceived = DateTime.Parse(receivedMsgs[receivedMsgs.Length - 1].MsgTimestamp);
            }
            catch (TimeoutException e)
            {
                Debug.Log(e.ToString());
                // Ignore, server did not reply on time
            }
            catch (Exception e)
            {
                // Other failures are logged and the loop yields one frame before asking again; a
                // timeout asks again without yielding.
                Debug.LogException(e);
                await UniTask.Yield();
            }
        }
    }

    /// <summary>
    /// Bytes 0 and 1 must be the start marker, bytes 2 to 5 hold the big-endian payload length, the
    /// buffer must be that length plus 8 long and end with the end marker; e.g. a 300-byte payload
    /// needs 308 bytes. Logs and returns null when a check or deserialization fails.
    /// </summary>
    Collaboration_MessageA ConvertBase64ToMessage(string base64Msg)
    {
        var readBuffer = Convert.FromBase64String(base64Msg);
        Collaboration_MessageA msg;
        
        // Check for consistency
        var payloadLen = (readBuffer[2] << 24) | (readBuffer[3] << 16) | (readBuffer[4] << 8) | readBuffer[5];
        // The length test comes before the end-marker reads, so short-circuit && keeps those
        // indexes inside the buffer.
        if (
            !(readBuffer[0] == 0xfa && readBuffer[1] == 0xaf 
            && (payloadLen + 8) == readBuffer.Length 
            && readBuffer[payloadLen + 6] == 0xaf && readBuffer[payloadLen + 7] == 0xfa)
            )
        {
            msg = null;
            Debug.LogException(new ArgumentException("CollaborationWebClientHandler: Error when converting base64-encoded Collaboration_MessageA. Exception: Start or end bytes in SSE sequence do not match (maybe payload length)."));
        }
        else
        {
            var payload = new byte[payloadLen];
            Array.Copy(readBuffer, 6, payload, 0, payloadLen);
            try
            {
                msg = Collaboration_MessageA.toMessage(payload);
            }
            catch (Exception e)
            {
                Debug.LogException(new SerializationException("CollaborationWebClientHandler: Error when deserializing Collaboration_MessageA. Exception: ", e));
                msg = null;
            }
        }
        
        return msg;
    }
    
    /// <summary>
    /// Cancels the token of the pending list request; both loops check _isTerminated before each
    /// pass.
    /// </summary>
    public override void Terminate()
    {
        if (_receivingTimerTokenSource != null)
        {
            _receivingTimerTokenSource.Cancel();
            Debug.Log("[CollaborationWebClientHandler] Cancelled web request for receiving actions!");   
        }

        _isTerminated = true;
    }
}
