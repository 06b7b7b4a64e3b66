/*
 * Keeps outgoing device messages in arrival order, each with an optional answer callback and a
 * caller object, and matches replies to the message at the head. Send turns the head message into
 * bytes, remembers them and counts the attempt. Answer then takes the received bytes, which must
 * begin with an echo of what was sent. It classifies the reply, strips the echo, checks the
 * checksum and passes the result to the callback. The head entry leaves when the callback accepts,
 * when there is no callback, or when a rejected reply follows the last allowed attempt.
 */
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.IO.Ports;

namespace EasyMonitor.Smi {
internal class MessageQueue {
    private Queue queue = new Queue(10);

    /// <summary>
    /// Bytes of the latest Send; Answer ignores replies while this is null, and an accepted answer
    /// clears it.
    /// </summary>
    byte[] lastSent;

    /// <summary>
    /// Attempts for the current head message; Send increments it and Remove resets it.
    /// </summary>
    private byte nSentCount;
    private byte nMaxSentCount = 3;

    /// <summary>
    /// Gets the message, the payload after the echo (null on any earlier error), the caller's
    /// object and the error; returning true accepts the reply.
    /// </summary>
    public delegate bool AnswerData(Message msg, byte[] answer, object o, TransmitError error);
    private struct Entry {
        public Message m;
        public AnswerData a;
        public object o;
    }

    public MessageQueue() {
    }
    public int Count {
        get { return queue.Count; }
    }
    public Message Remove() {
        nSentCount = 0;
        if (queue.Count == 0)
            return null;
        return ((Entry)queue.Dequeue()).m;
    }
    public void Add(Message msg, AnswerData d, object o) {
        Entry e;
        e.m = msg;
        e.a = d;
        e.o = o;
        queue.Enqueue(e);
    }

    public Message Peek() {
        if (queue.Count == 0)
            return null;
        return ((Entry)queue.Peek()).m;
    }
    /// <summary>
    /// Process the answer from the device
    /// </summary>
    /// <param name="buff">
    /// can only be null if a timeout occurred
    /// </param>
    public bool Answer(byte[] buff, bool bFramingError) {
        if (queue.Count > 0 && lastSent != null) {
            TransmitError transmitError = TransmitError.NoError;

            if (bFramingError) {
                transmitError = TransmitError.Framing;
            }
            else if (buff == null) {
                transmitError = TransmitError.Timeout;
            }
            else if (AnswerEqualsLastSent(buff)) {
                // A reply equal to the sent bytes holds only the echo, so it is treated as no
                // answer.
                transmitError = TransmitError.Timeout;
            }
            // search for reflection of the sent bytes
            if (transmitError == TransmitError.NoError) {
                // The reply must start with exactly the sent bytes, or it is a reflection error.
                if (buff.Length < lastSent.Length) {
                    transmitError = TransmitError.ReflectionError;
                }
                else {
                    for (int i = 0; i < lastSent.Length; i++) {
                        if (lastSent[i] != buff[i]) {
                            transmitError = TransmitError.ReflectionError;
                            break;
                        }
                    }
                }
            }
            Entry currentMessage = (Entry)queue.Peek();
            if (currentMessage.a != null) {
                byte[] b = null;
                if (transmitError == TransmitError.NoError) {
                    // Example: 4 sent bytes and a 7-byte reply give a 3-byte payload taken from
                    // index 4.
                    b = new byte[buff.Length - lastSent.Length];
                    for (int i = 0; i < b.Length; i++)
                        b[i] = buff[i + lastSent.Length];
                    // Only standard-format payloads longer than one byte are checksum-tested.
                    if (b.Length > 1 && currentMessage.m.StartByte.StdFormat && !Message.TestCheckSum(b))
                        transmitError = TransmitError.ChecksumError;
                }

                if (currentMessage.a(currentMessage.m, b, currentMessage.o, transmitError)) {
                    Remove();
                    lastSent = null;
                }
                else {
                    // A rejected message stays queued for a resend, and is dropped only once the
                    // attempt limit is reached.
                    if (nSentCount == nMaxSentCount)
                        Remove();
                    return false;
                }
            }
            else {
                Remove();
            }
        }
        return true;
    }

    public byte[] Send() {
        Message msg = Peek();
        if (msg != null) {
            lastSent = msg.GetBytes();
            nSentCount++;
            return lastSent;
        }
        return null;
    }

    private bool AnswerEqualsLastSent(byte[] answer) {
        if (lastSent == null)
            return false;
        if (lastSent.Length != answer.Length)
            return false;
        for (int i = 0; i < lastSent.Length; i++) {
            if (lastSent[i] != answer[i])
                return false;
        }
        return true;
    }

    public bool MaxSentReached() {
        return nSentCount == nMaxSentCount;
    }

    public enum TransmitError { NoError, ChecksumError, ReflectionError, Timeout, Framing }
}
}
