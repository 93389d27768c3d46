/*
 * Ring buffer of 8192 records for passing data between threads. Enqueue copies a record's fields
 * and bytes into a slot allocated in advance, so a caller may reuse one record and its array. head
 * is the next slot to fill, tail the next to take. A full queue drops a new record silently, and
 * Dequeue throws on an empty one.
 */
using System;
using System.Text;
namespace abstractState
{
    public class StructQueue
    {
        public struct qStruct
        {
            public QRecordType qRecordType;
            public int errorCode;
            public int returnCode;
            public DateTime timeStamp;
            public Program.CPFStates state;
            public byte[] byteArray;
        }

        const int qDepth = 8192;
        public const int byteArrayWidth = 512;//so it will carry an optode IPR correlations buffer
        private static qStruct[] queue;
        private static qStruct returnStruct;
        private static int head;
        private static int tail;
        private static int count;

        /// <summary>
        /// The fields are static, so constructing another StructQueue replaces the shared ring and
        /// drops every queued record.
        /// </summary>
        public StructQueue()
        {
            queue = new qStruct[qDepth];
            head = 0;
            tail = 0;
            count = 0;
            for (int i = 0; i < qDepth; i++)
                queue[i].byteArray = new byte[byteArrayWidth];
        }

        private static Object StructQueueLock = new Object();

        private static qStruct qS = new qStruct();
        private static StringBuilder sbEnqueueErrorMsg =
            new StringBuilder("Enqueue Error: Queue full");

        public int Count
        {
            get { return count; }
        }

        public void Clear()
        {
            count = 0;
            tail = head;
        }

        public void Enqueue(qStruct inStruct)
        {

            // Records are queued and taken off on different threads, so both hold StructQueueLock.
            lock (StructQueueLock)
            {
                if (count >= qDepth)
                {
                    return;
                }
                queue[head].qRecordType = inStruct.qRecordType;
                queue[head].timeStamp = inStruct.timeStamp;
                queue[head].state = inStruct.state;
                queue[head].errorCode = inStruct.errorCode;
                queue[head].returnCode = inStruct.returnCode;
                // Copies the caller's whole array into the slot's own array, so the caller's array
                // must be at most 512 bytes.
                Array.Copy(inStruct.byteArray, queue[head].byteArray, inStruct.byteArray.Length);
                // Wraps round: from slot 8191 the next slot is 0.
                head = (head + 1) % qDepth;
                count++;
            }
        }

        public qStruct Dequeue()
        {
            lock (StructQueueLock)
            {
                if (count == 0)
                {
                    throw (new System.InvalidOperationException("Queue is empty"));
                }
                // The returned byteArray is the slot's own array, so its bytes are overwritten
                // when head wraps round to this slot.
                returnStruct = queue[tail];
                tail = (tail + 1) % qDepth;
                count--;
                return returnStruct;
            }
        }

        public enum QRecordType
        {
            Optode,
            SBE41,
            FLBB,
            CN0254,
            PTH,
            InstrumentHandler,
            BTConsole,
            EVK7,
            IModem,
            StructQueue,
            WriteLog,
            PositionReport,
            MT_MessageArrived,
            FileReceived,
            FileSent
        }
    }
}
