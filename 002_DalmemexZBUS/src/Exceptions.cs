using System;
using System.Runtime.Serialization;

namespace Dalmemex.ZBUS
{

    /// <summary>
    /// Исключение ZBusException будет сгенерировано при невыполнении операций
    /// с использованием протокола ZBus, <br/> такие как:
    /// неверная контрольная сумма или формат сообщения, ошибки ввода-вывода.
    /// </summary>
    [Serializable]
    public class ZBusException : Exception
    {
        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        public ZBusException() : base() { }

        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        public ZBusException(string message) : base(message) { }

        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        public ZBusException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        protected ZBusException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// GetObjectData()
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the base data is written. The type adds no fields, so nothing more is needed to
            // round-trip it through serialization.
            base.GetObjectData(info, context);
        }
    }

    /// <summary>
    /// Исключение TransportClosedException генерируется, <br/>
    /// если невозможно передать данные из-за закрытого порта ввода-вывода.
    /// </summary>
    [Serializable]
    internal class TransportClosedException : Exception
    {
        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        public TransportClosedException() : base() { }

        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        public TransportClosedException(string message) : base(message) { }

        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        public TransportClosedException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        protected TransportClosedException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// GetObjectData()
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the base state is serialized. This exception is internal, so it should not
            // cross the library boundary unwrapped.
            base.GetObjectData(info, context);
        }
    }

    /// <summary>
    /// Исключение TransportTransmitException генерируется, <br/>
    /// если невозможно передать данные дургим ошибкам передачи данных.
    /// </summary>
    [Serializable]
    internal class TransportTransmitException : Exception
    {
        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        public TransportTransmitException() : base() { }

        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        public TransportTransmitException(string message) : base(message) { }

        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        public TransportTransmitException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        protected TransportTransmitException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// GetObjectData()
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the base state is serialized. ReadData in the serial transport also throws this
            // type for read failures, not only for write failures.
            base.GetObjectData(info, context);
        }
    }

    /// <summary>
    /// Исключение TransportReceiveException генерируется, <br/>
    /// если невозможно принять данные дургим ошибкам приема данных
    /// </summary>
    [Serializable]
    internal class TransportReceiveException : Exception
    {
        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        public TransportReceiveException() : base() { }

        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        public TransportReceiveException(string message) : base(message) { }

        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        public TransportReceiveException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        protected TransportReceiveException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// GetObjectData()
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the base state is serialized. Nothing in the transport code throws this
            // type.
            base.GetObjectData(info, context);
        }
    }
}
