/*
 * Replaces the socket with HTTP calls to a relay. The constructor starts two loops that run until
 * _isTerminated is set. SendingTask moves queued messages into a pending list and posts them
 * through SendImmediate, keeping the list when a post fails so it can be retried. ReceivingTask
 * polls the list-actions address with a "from" time, decodes each base64 payload, raises
 * OnReceiveMsg and then moves the cursor forward.
 */
using RelayServiceResponse = Script.Collaboration.RelayServiceResponse;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Script.Collaboration;
using Studio.Application.Services.DataManagement;
using UnityEngine;

public class
    CollaborationWebClientHandler : CollaborationClientHandler
{
    private readonly HttpClient _client = new HttpClient();
    private readonly string _putActionUri;
    private readonly string _listActionsURIFormat;
    /// <summary>
    /// Poll cursor. It starts at the server time passed in, so only actions after that moment are
    /// requested.
    /// </summary>
    private DateTime _lastReceivedActionDateTime;
    private bool _isReady;
    private readonly HttpWebResponse _httpWebResponse;

    public CollaborationWebClientHandler(string putActionUri, string listActionsUriFormat, DateTime serverDateTime)
    {
        _putActionUri = putActionUri;
        _listActionsURIFormat = listActionsUriFormat;
        _lastReceivedActionDateTime = serverDateTime;

        ReceivingTask().Forget();
        SendingTask().Forget();
    }

    /// <summary>
    /// Posts each message as its own multipart request, in list order. It returns false at the
    /// first non-success status or exception, and later messages are not tried. An empty list
    /// returns true.
    /// </summary>
    public async UniTask<bool> SendImmediate(List<Collaboration_MessageA> msgList)
    {
        await UniTask.Yield(); // To make sure that it works properly when called by Thread
        foreach (var v in msgList)
        {
            if (v.initiatorId == null)
                v.initiatorId = CollaborationManager.current.myId;
            var data = Collaboration_MessageA.toBytes(v);
            using var content = new MultipartFormDataContent();
            content.Add(new ByteArrayContent(data), "payload", "payload");
            try
            {
                var response = await _client.PostAsync(_putActionUri, content);

                await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                    return false;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        return true;
    }

    private async UniTask SendingTask()
    {
        var msgList = new List<Collaboration_MessageA>();
        while (!_isTerminated)
        {
            // Waits in 50 ms steps only while nothing is pending. A failed batch is still in
            // msgList, so this wait is skipped and the batch is retried.
            while (msgList.Count == 0 && _sendingQueue.Count == 0)
            {
                await Task.Delay(50);
            }

            // Drains the whole queue with no per-pass cap.
            while (_sendingQueue.Count > 0)
            {
                lock (this)
                {
                    msgList.Add(_sendingQueue.Dequeue());
                }
            }

            var success = await SendImmediate(msgList);

            // After more than 10 failures in a row, OnFailToSendMsg fires on every further failure
            // until a send succeeds. Each failure is followed by a 100 ms pause.
            if (!success)
            {
                _sendFailCount++;
                if (_sendFailCount > 10 && OnFailToSendMsg != null)
                    OnFailToSendMsg(this);

                await Task.Delay(100);
            }
            else
            {
                msgList.Clear();
                _sendFailCount = 0;
            }
        }
    }

    private async UniTask ReceivingTask()
    {
        while (!_isTerminated)
        {
            try
            {
                // The cursor is sent as UTC text to the millisecond. Since it is appended with
                // "&from=", the format must already hold a query string.
                var fromTime = _lastReceivedActionDateTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fff");
                var api = _listActionsURIFormat + "&from=" + fromTime;

                var responseContent = await NetworkFileService.Instance.GetStringFromURLAsync(api, CancellationToken.None, 10);
                var responseDataList = JsonConvert.DeserializeObject<RelayServiceResponse.ActionResponse[]>(responseContent);

                // On an empty reply, continue skips the delay at the end of the loop, so the wait
                // is 100 ms.
                if (responseDataList.Length == 0)
                {
                    await Task.Delay(100);
                    continue;
                }

                foreach (var data in responseDataList)
                {
                    ParseBytesToMessage(Convert.FromBase64String(data.Payload));
                }
                // The last item's UpdatedAt becomes the next from time.
                _lastReceivedActionDateTime = responseDataList.Last().UpdatedAt;
            }
            catch (Exception e)
            {
                // Any failure, including bad JSON or a failed request, sets _isTerminated, which
                // stops both loops, and raises OnDisconnected. No further poll is made.
                Debug.LogException(e);
                _isTerminated = true;
                OnDisconnected?.Invoke(this);
            }

            await Task.Delay(100);
        }
    }

    private void ParseBytesToMessage(byte[] readBuffer)
    {
        var msg = Collaboration_MessageA.toMessage(readBuffer);
        if (OnReceiveMsg != null)
            OnReceiveMsg(new Collaboration_MessageW(this, msg));
    }

    public override void Terminate()
    {
        _isTerminated = true;
        try
        {
            _httpWebResponse?.Close();
        }
        catch
        {
        }
    }
}
