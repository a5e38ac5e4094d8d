/*
 * Defines event-argument types for reporting task progress and errors. Each type takes all its
 * values in its constructor. It exposes them through public getters whose setters are private, so
 * handlers receiving an instance cannot change it.
 */
using System;
using KWP2000Packet_PacketType = CarExchangeStorageLib.KWP2000Packet_PacketType;
using CarExchangeStorageLib;
using ISOTPPacket_PacketType = CarExchangeStorageLib.ISOTPPacket_PacketType;

namespace ML2Mini
{
    public class ProgressEventArgs : EventArgs
    {
        public enum TaskType
        {
            GenerateSequence
        }

        private TaskType _taskType;
        /// <summary>
        /// Stored exactly as passed; the constructor applies no range check or clamping.
        /// </summary>
        private float _progress;

        public TaskType taskType
        {
            get
            {
                return _taskType;
            }
            private set
            {
                _taskType = value;
            }
        }
        public float progress
        {
            get
            {
                return _progress;
            }
            private set
            {
                _progress = value;
            }
        }

        /// <summary>
        /// Assigns through the private setters, which only store the values.
        /// </summary>
        public ProgressEventArgs(TaskType taskType, float progress) : base()
        {
            this.taskType = taskType;
            this.progress = progress;
        }
    }

    public class ErrorEventArgs : EventArgs
    {
        public enum ErrorType
        {
            GeneralError
        }

        private ErrorType _type;
        /// <summary>
        /// Stored unchecked, so it may be null or empty if the caller passes that.
        /// </summary>
        private string _description;

        public ErrorType type
        {
            get
            {
                return _type;
            }
            private set
            {
                _type = value;
            }
        }
        public string description
        {
            get
            {
                return _description;
            }
            private set
            {
                _description = value;
            }
        }

        /// <summary>
        /// Assigns through the private setters without validating either argument.
        /// </summary>
        public ErrorEventArgs(ErrorType errorType, string errorDescription) : base()
        {
            type = errorType;
            description = errorDescription;
        }
    }
}
