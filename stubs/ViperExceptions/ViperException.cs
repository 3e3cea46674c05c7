// Stand-in for the host program's ViperExceptions library: the exception a driver throws to fail a
// job, carrying the error code that the host reports.
using System;
using AlgoFoundation;

namespace ViperExceptions {
    public class ViperException : Exception {
        public ViperException(ErrorCodes errorCode, string message) : base(message) {
            this.ErrorCode = errorCode;
            }

        public ErrorCodes ErrorCode { get; }
        }
    }
