/*
 * Static helpers for converting between byte, sbyte and char arrays, unsigned right shifts on
 * signed numbers, identity casts, hashtable puts and stream reads. ThreadClass wraps a
 * System.Threading.Thread behind a start, join and abort interface. RFBProto uses
 * ToCharArray(byte[]) to turn received protocol bytes into strings.
 */
using System;
using System.IO;
using System.Collections;

public class SupportClass
{

    /// <summary>
    /// Runs either the overridable Run method or a supplied delegate on one wrapped thread; Start
    /// may be called only once, as with Thread.
    /// </summary>
    public class ThreadClass : IThreadRunnable
    {
        private System.Threading.Thread threadField;

        /// <summary>
        /// The thread targets this instance's Run, so a subclass overrides Run to supply the work.
        /// </summary>
        public ThreadClass()
        {
            threadField = new System.Threading.Thread(new System.Threading.ThreadStart(Run));
        }

        public ThreadClass(System.Threading.ThreadStart Start)
        {
            threadField = new System.Threading.Thread(Start);
        }

        public virtual void Run()
        {
        }

        public virtual void Start()
        {
            threadField.Start();
        }

        /// <summary>
        /// Setting Instance replaces the wrapped thread, and every other member then acts on the
        /// new one.
        /// </summary>
        public System.Threading.Thread Instance
        {
            get
            {
                return threadField;
            }
            set
            {
                threadField = value;
            }
        }

        public string Name
        {
            get
            {
                return threadField.Name;
            }
            set
            {
                // The name is set only while it is still null, so the first name given sticks and
                // later sets are ignored.
                if (threadField.Name == null)
                    threadField.Name = value;
            }
        }

        public System.Threading.ThreadPriority Priority
        {
            get
            {
                return threadField.Priority;
            }
            set
            {
                threadField.Priority = value;
            }
        }

        public bool IsAlive
        {
            get
            {
                return threadField.IsAlive;
            }
        }

        public bool IsBackground
        {
            get
            {
                return threadField.IsBackground;
            }
            set
            {
                threadField.IsBackground = value;
            }
        }

        public void Join()
        {
            threadField.Join();
        }

        /// <summary>
        /// TimeSpan counts 100-nanosecond ticks, so milliseconds are multiplied by 10000; 5 ms
        /// waits 50000 ticks.
        /// </summary>
        public void Join(long ms)
        {
            lock (this)
            {
                threadField.Join(new System.TimeSpan(ms * 10000));
            }
        }

        public void Join(long ms, int nanoseconds)
        {
            lock (this)
            {
                // Nanoseconds are added as whole ticks: Join(5, 250) waits 50000 + 2 = 50002
                // ticks, and the remaining 50 ns are dropped.
                threadField.Join(new System.TimeSpan(ms * 10000 + nanoseconds / 100));
            }
        }

        public void Resume()
        {
            threadField.Resume();
        }

        public void Abort()
        {
            threadField.Abort();
        }

        public void Abort(object stateInfo)
        {
            lock (this)
            {
                threadField.Abort(stateInfo);
            }
        }

        public void Suspend()
        {
            threadField.Suspend();
        }

        public override string ToString()
        {
            // Produces "Thread[name,priority,]" with a trailing comma and an empty third field.
            return "Thread[" + Name + "," + Priority.ToString() + "," + "]";
        }

        public static ThreadClass Current()
        {
            // The constructor first builds an unstarted thread for Run, which is then replaced by
            // the calling thread, so the wrapper reports on the current thread.
            ThreadClass CurrentThread = new ThreadClass();
            CurrentThread.Instance = System.Threading.Thread.CurrentThread;
            return CurrentThread;
        }
    }

    /*******************************/
    /// <summary>
    /// Converts an array of sbytes to an array of bytes
    /// </summary>
    /// <param name="sbyteArray">The array of sbytes to be converted</param>
    /// <returns>The new array of bytes</returns>
    public static byte[] ToByteArray(sbyte[] sbyteArray)
    {
        // Each sbyte keeps its bit pattern, so -1 becomes 255.
        byte[] byteArray = new byte[sbyteArray.Length];
        for (int index = 0; index < sbyteArray.Length; index++)
            byteArray[index] = (byte)sbyteArray[index];
        return byteArray;
    }
    /*******************************/
    /// <summary>
    /// Serializes a string into an array of bytes
    /// </summary>
    /// <param name="sourceString">The string to be serialized</param>
    /// <returns>The array of bytes</returns>
    public static System.Byte[] ToByteArray(System.String sourceString)
    {
        // Each char is cast to byte, keeping only its low 8 bits; one byte per char, with no
        // encoding applied.
        byte[] byteArray = new byte[sourceString.Length];
        for (int index = 0; index < sourceString.Length; index++)
            byteArray[index] = (byte)sourceString[index];
        return byteArray;
    }
    /*******************************/
    /// <summary>
    /// Converts an array of bytes to an array of sbytes
    /// </summary>
    /// <param name="byteArray">The array of bytes to convert</param>
    /// <returns>The new array of sbytes</returns>
    public static sbyte[] ToSByteArray(byte[] byteArray)
    {
        // Values above 127 wrap to negatives, so 200 becomes -56.
        sbyte[] sbyteArray = new sbyte[byteArray.Length];
        for (int index = 0; index < byteArray.Length; index++)
            sbyteArray[index] = (sbyte)byteArray[index];
        return sbyteArray;
    }
    /*************************************/
    /// <summary>
    /// Converts an array of sbytes to an array of chars
    /// </summary>
    /// <param name="sByteArray">The array of sbytes to convert</param>
    /// <returns>The new array of chars</returns>
    public static char[] ToCharArray(sbyte[] sByteArray)
    {
        char[] charArray = new char[sByteArray.Length];
        for (int index = 0; index < sByteArray.Length; index++)
            charArray[index] = (char)(byte)sByteArray[index];
        return charArray;
    }
    /*******************************/
    /// <summary>
    /// Converts an array of bytes to an array of chars
    /// </summary>
    /// <param name="byteArray">The array of bytes to convert</param>
    /// <returns>The new array of chars</returns>
    public static char[] ToCharArray(byte[] byteArray)
    {
        char[] charArray = new char[byteArray.Length];
        // Array.CopyTo widens each byte to a char with the same numeric value, so 0x41 becomes
        // 'A'.
        byteArray.CopyTo(charArray, 0);
        return charArray;
    }
    /*******************************/
    /// <summary>
    /// Writes the exception stack trace to the received stream
    /// </summary>
    /// <param name="throwable">Exception to obtain information from</param>
    /// <param name="stream">Output sream used to write to</param>
    public static void WriteStackTrace(Exception throwable, TextWriter stream)
    {
        stream.Write(throwable.StackTrace);
        stream.Flush();
    }
    /*******************************/
    /// <summary>
    /// Performs an unsigned bitwise right shift with the specified number
    /// </summary>
    /// <param name="number">Number to operate on</param>
    /// <param name="bits">Ammount of bits to shift</param>
    /// <returns>The resulting number from the shift operation</returns>
    public static int URShift(int number, int bits)
    {
        // Non-negative numbers shift normally. For negatives, ~bits masked to 5 bits equals 31 -
        // bits, so the term adds 2^(32 - bits) and replaces the copied sign bits. For -16 >> 4: -1
        // + 2^28 = 268435455, the unsigned result. With bits = 0, 2 << 31 overflows to 0 and the
        // number is returned unchanged.
        if (number >= 0)
            return number >> bits;
        else
            return (number >> bits) + (2 << ~bits);
    }
    /*******************************/
    /// <summary>
    /// Performs an unsigned bitwise right shift with the specified number
    /// </summary>
    /// <param name="number">Number to operate on</param>
    /// <param name="bits">Ammount of bits to shift</param>
    /// <returns>The resulting number from the shift operation</returns>
    public static int URShift(int number, long bits)
    {
        // The long shift count is cast to int before delegating, and the shift itself masks it to
        // the low 5 bits.
        return URShift(number, (int)bits);
    }
    /*******************************/
    /// <summary>
    /// Performs an unsigned bitwise right shift with the specified number
    /// </summary>
    /// <param name="number">Number to operate on</param>
    /// <param name="bits">Ammount of bits to shift</param>
    /// <returns>The resulting number from the shift operation</returns>
    public static long URShift(long number, int bits)
    {
        // Same idea with 64-bit values: ~bits masked to 6 bits is 63 - bits, so 2L << (63 - bits)
        // adds 2^(64 - bits).
        if (number >= 0)
            return number >> bits;
        else
            return (number >> bits) + (2L << ~bits);
    }
    /*******************************/
    /// <summary>
    /// Performs an unsigned bitwise right shift with the specified number
    /// </summary>
    /// <param name="number">Number to operate on</param>
    /// <param name="bits">Ammount of bits to shift</param>
    /// <returns>The resulting number from the shift operation</returns>
    public static long URShift(long number, long bits)
    {
        return URShift(number, (int)bits);
    }
    /*******************************/
    /// <summary>
    /// Returns the object received, this function is useful in situations 
    /// where the Type is int and a long is required as parameter
    /// </summary>
    /// <param name="literal">Literal number</param>
    /// <returns>The literal number received</returns>
    public static long Identity(long literal)
    {
        return literal;
    }
    /*******************************/
    /// <summary>
    /// Returns the object received, this function is useful in situations 
    /// where the Type is int and an unsigned long is required as parameter
    /// </summary>
    /// <param name="literal">Literal number</param>
    /// <returns>The literal number received</returns>
    public static ulong Identity(ulong literal)
    {
        return literal;
    }
    /*******************************/
    /// <summary>
    /// Returns the object received, this function is useful in situations 
    /// where the Type is int/long and a float is required as parameter
    /// </summary>
    /// <param name="literal">Literal number</param>
    /// <returns>The literal number received</returns>
    public static float Identity(float literal)
    {
        return literal;
    }
    /*******************************/
    /// <summary>
    /// Returns the object received, this function is useful in situations 
    /// where the Type is int/long and a double is required as parameter
    /// </summary>
    /// <param name="literal">Literal number</param>
    /// <returns>The literal number received</returns>
    public static double Identity(double literal)
    {
        return literal;
    }
    /*******************************/
    /// <summary>
    /// Sets the value for the key received in the hashtable received
    /// </summary>
    /// <param name="hashTable">Hashtable to operate on</param>
    /// <param name="key">Key whose value will be set</param>
    /// <param name="newValue">New value for the key</param>
    /// <returns>The old value for the key or null if it does not exist</returns>
    public static System.Object PutElement(Hashtable hashTable, System.Object key, System.Object newValue)
    {
        // Hashtable's indexer returns null for a missing key and adds or overwrites on set, so
        // this inserts or replaces and returns the previous value or null.
        object element = hashTable[key];
        hashTable[key] = newValue;
        return element;
    }
    /*******************************/
    /// <summary>
    /// Performs the read operation from the specified stream
    /// </summary>
    /// <param name="sourceStream">The stream from which to read</param>
    /// <param name="target">The array to which the bytes read will be written</param>
    /// <param name="start">The index in the destinatinArray where the data will be copied</param>
    /// <param name="count">The number of bytes to be read</param>
    public static int ReadInput(System.IO.Stream sourceStream, ref sbyte[] target, int start, int count)
    {
        // A temporary array of the target's full length lets bytes land at the same indices as in
        // target; bytesRead may be less than count, and only that many entries are copied.
        byte[] receiver = new byte[target.Length];
        int bytesRead = sourceStream.Read(receiver, start, count);
        for (int i = start; i < start + bytesRead; i++)
            target[i] = (sbyte)receiver[i];
        return bytesRead;
    }
    /*******************************/
    /// <summary>
    /// Performs the read operation from the specified TextReader
    /// </summary>
    /// <param name="sourceTextReader">The TextReader from which to read</param>
    /// <param name="target">The array to which the bytes read will be written</param>
    /// <param name="start">The index in the destinatinArray where the data will be copied</param>
    /// <param name="count">The number of bytes to be read</param>
    public static int ReadInput(System.IO.TextReader sourceTextReader, ref sbyte[] target, int start, int count)
    {
        char[] charArray = new char[target.Length];
        // Chars are read into matching positions and then cast to sbyte, keeping only the low 8
        // bits of each char.
        int bytesRead = sourceTextReader.Read(charArray, start, count);
        for (int index = start; index < start + bytesRead; index++)
            target[index] = (sbyte)charArray[index];
        return bytesRead;
    }
}
