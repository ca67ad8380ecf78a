/*
 * Carries collaboration messages over a stream in frames: two start-marker bytes, a four-byte
 * big-endian payload length, the serialized payload, and two end-marker bytes. The socket
 * constructor starts two loops that are not awaited. SendingTask drains _sendingQueue, which Send
 * fills under a lock, and writes each batch through SendImmediate. ReceivingTask rebuilds frames
 * from the bytes read, and ParseBytesToMessage tags each message with this handler and raises
 * OnReceiveMsg. Both loops stop checking once _isTerminated is set, either by Terminate or when
 * the stream ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class CollaborationClientHandler
{
    public delegate void CollaborationMessageDelegate(Collaboration_MessageW msg);

    public delegate void CollaborationClientHandlerDelegate(CollaborationClientHandler clientHandler);

    /// <summary>
    /// Public fields rather than events, so an assignment replaces any earlier handler.
    /// </summary>
    public CollaborationMessageDelegate OnReceiveMsg;
    public CollaborationClientHandlerDelegate OnDisconnected;
    public CollaborationClientHandlerDelegate OnFailToSendMsg;

    protected TcpClient _socket;
    protected NetworkStream _stream;
    protected Queue<Collaboration_MessageA> _sendingQueue = new Queue<Collaboration_MessageA>();
    protected bool _isTerminated;
    /// <summary>
    /// Counts consecutive failed batch sends and is reset on the first success.
    /// </summary>
    protected int _sendFailCount;
    protected byte[] _startBytes = new byte[] { 0xfa, 0xaf };
    protected byte[] _endBytes = new byte[] { 0xaf, 0xfa };
    /// <summary>
    /// Scratch buffer reused for every frame's length header.
    /// </summary>
    protected byte[] _payloadLength = new byte[4];

    /// <summary>
    /// Leaves the socket and stream unset and starts no loops.
    /// </summary>
    public CollaborationClientHandler()
    {

    }

    public CollaborationClientHandler(TcpClient socket)
    {
        _socket = socket;
        _socket.SendBufferSize = 8192;
        _socket.ReceiveBufferSize = 8192;
        _stream = _socket.GetStream();

        // Both loops run for the handler's lifetime without being awaited.
        ReceivingTask().Forget();
        SendingTask().Forget();
    }

    public CollaborationClientHandler(string uri)
    {
        _socket.SendBufferSize = 8192;
        _socket.ReceiveBufferSize = 8192;
        _stream = _socket.GetStream();

        ReceivingTask().Forget();
        SendingTask().Forget();
    }

    public void Send(Collaboration_MessageA msg)
    {
        lock (this)
        {
            _sendingQueue.Enqueue(msg);
        }
    }

    /// <summary>
    /// Writes each message as one frame and fills a missing initiatorId with the local id first. It
    /// returns false at the first failed write, and messages before it have already been sent.
    /// </summary>
    async public UniTask<bool> SendImmediate(List<Collaboration_MessageA> msgList)
    {
        foreach (var msg in msgList)
        {
            if (msg.initiatorId == null)
            {
                msg.initiatorId = CollaborationManager.current.myId;
            }
            int payloadLen;
            var msgBytes = Collaboration_MessageA.toBytes(msg);
            payloadLen = msgBytes.Length;
            // Big-endian order: a 300-byte payload (0x12C) gives 00 00 01 2C, so the whole frame
            // is 308 bytes.
            _payloadLength[0] = (byte)(payloadLen >> 24 & 0xFF);
            _payloadLength[1] = (byte)(payloadLen >> 16 & 0xFF);
            _payloadLength[2] = (byte)(payloadLen >> 8 & 0xFF);
            _payloadLength[3] = (byte)(payloadLen & 0xFF);
            
            try
            {
                _stream.Write(_startBytes, 0, 2);
                _stream.Write(_payloadLength, 0, 4);
                _stream.Write(msgBytes, 0, msgBytes.Length);
                _stream.Write(_endBytes, 0, 2);
                _stream.Flush();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The loop polls every 50 ms while idle. A failed batch stays in msgList, and newly queued
    /// messages are appended to it, so the whole batch is retried after 100 ms. The count is not
    /// reset on failure, so OnFailToSendMsg fires on the eleventh consecutive failure and on every
    /// one after it.
    /// </summary>
    async protected UniTask SendingTask()
    {
        var msgList = new List<Collaboration_MessageA>();
        while (!_isTerminated)
        {
            if (msgList.Count == 0 && _sendingQueue.Count == 0)
            {
                await Task.Delay(50);
                continue;
            }
            
            while (_sendingQueue.Count > 0)
            {
                lock (this)
                {
                    msgList.Add(_sendingQueue.Dequeue());
                }
            }

            if (await SendImmediate(msgList) == false)
            {
                _sendFailCount++;
                if (_sendFailCount > 10)
                {
                    OnFailToSendMsg?.Invoke(this);
                }
                
                await Task.Delay(100);
            }
            else
            {
                msgList.Clear();
                _sendFailCount = 0;
            }
        }
    }

    async protected UniTask ReceivingTask()
    {
        // Bytes accumulate here across reads, which take at most 8192 bytes into the free tail.
        // The largest payload accepted is the buffer length minus the 8 framing bytes.
        var readBuffer = new byte[8192000];
        var readLen = 0;
        // -1 means no header has been parsed yet; offset marks the start of the candidate frame
        // within the buffer.
        var payloadLen = -1;
        var offset = 0;
        var readCount = 0;
        try
        {
            while (!_isTerminated)
            {
                readCount = await _stream.ReadAsync(readBuffer, readLen, Math.Min(8192, readBuffer.Length - readLen));
                if (readCount > 0)
                {
                    readLen += readCount;
                }
                else
                {
                    // A zero-length read means the peer closed the stream; bytes already buffered
                    // are still processed before the loop ends.
                    _isTerminated = true;
                    OnDisconnected?.Invoke(this);
                }

                // Eight bytes are the smallest possible frame: markers and length with an empty
                // payload.
                while (readLen >= offset + 8 && (payloadLen == -1 || payloadLen <= readLen + offset))
                {
                    if (readBuffer[offset] == 0xfa && readBuffer[offset + 1] == 0xaf)
                    {
                        payloadLen = 0;
                        payloadLen |= (readBuffer[offset + 2] << 24);
                        payloadLen |= (readBuffer[offset + 3] << 16);
                        payloadLen |= (readBuffer[offset + 4] << 8);
                        payloadLen |= (readBuffer[offset + 5]);
                        // A length outside this range throws, which is caught below and reported
                        // as a disconnect.
                        if (payloadLen < 0 || payloadLen > readBuffer.Length - 8)
                        {
                            throw new InvalidDataException("Collaboration frame payload length out of range: " + payloadLen);
                        }
                        // The whole frame must be buffered: with payloadLen 10 at offset 0 this
                        // needs 18 bytes, otherwise it waits for more input.
                        if (readLen >= payloadLen + 8 + offset)
                        {
                            if (readBuffer[payloadLen + 6 + offset] == 0xaf &&
                                readBuffer[payloadLen + 7 + offset] == 0xfa)
                            {
                                var payload = new byte[payloadLen];
                                Array.Copy(readBuffer, 6 + offset, payload, 0, payloadLen);
                                ParseBytesToMessage(payload);

                                // Keeps the bytes after the frame by moving them to the front:
                                // with 20 buffered and an 18-byte frame, 2 bytes move to index 0.
                                readLen -= (payloadLen + 8 + offset);
                                if (readLen > 0)
                                {
                                    payload = new byte[readLen];
                                    Array.Copy(readBuffer, payloadLen + 8 + offset, payload, 0, readLen);
                                    Array.Copy(payload, 0, readBuffer, 0, readLen);
                                }

                                payloadLen = -1;
                                offset = 0;
                            }
                            else
                            {
                                // A start marker without a matching end marker is treated as a
                                // false start, so scanning resumes one byte later.
                                payloadLen = -1;
                                offset++;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        // Scans for the next start marker and stops before the last byte, which
                        // may be the first half of a marker.
                        while (offset < readLen - 1)
                        {
                            if (readBuffer[offset] == 0xfa && readBuffer[offset + 1] == 0xaf)
                            {
                                break;
                            }

                            offset++;
                        }

                        if (offset > 0)
                        {
                            // Drops the skipped bytes so a candidate frame begins at index 0.
                            Array.Copy(readBuffer, offset, readBuffer, 0, readLen - offset);
                            readLen -= offset;
                            offset = 0;
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Any failure, including a bad length or a parse error, ends receiving and is reported
            // as a disconnect.
            OnDisconnected?.Invoke(this);
            Debug.LogException(e);
        }
    }

    protected void ParseBytesToMessage(byte[] readBuffer)
    {
        var msg = Collaboration_MessageA.toMessage(readBuffer);
        // The message is wrapped with this handler so listeners know which connection it came
        // from.
        OnReceiveMsg?.Invoke(new Collaboration_MessageW(this, msg));
    }

    public virtual void Terminate()
    {
        // The loops see this flag at their next check and exit.
        _isTerminated = true;
        if (_socket != null)
        {
            _socket.Close();
        }
    }
}
