/*
 * Carries one log record as a timestamp plus four string values, each exposed through a get/set
 * property that stores and returns the value unchanged, with no validation.
 */
using System;
namespace Model {
    public class LogEntry {
        /// <summary>
        /// Reads as DateTime.MinValue until assigned, because the constructor sets nothing.
        /// </summary>
        private DateTime dateTime;
        /// <summary>
        /// This and the other string fields stay null until their setters are called.
        /// </summary>
        private string ipAddress;
        private string machineName;
        private string userId;
        private string functionId;
        public LogEntry() {
        }
        public DateTime DateTime {
            get {
                return dateTime;
            }
            set {
                dateTime = value;
            }
        }
        public string IpAddress {
            get {
                return ipAddress;
            }
            set {
                ipAddress = value;
            }
        }
        public string MachineName {
            get {
                return machineName;
            }
            set {
                machineName = value;
            }
        }
        public string UserId {
            get {
                return userId;
            }
            set {
                userId = value;
            }
        }
        public string FunctionId {
            get {
                return functionId;
            }
            set {
                functionId = value;
            }
        }
    }
}
