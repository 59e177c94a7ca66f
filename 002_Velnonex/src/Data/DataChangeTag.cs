/*
 * Tracks a data status, a count of updates made since that status was set, and an error message.
 * Copy takes a snapshot through Let, and Equals compares status and update count but not the
 * message.
 */
namespace Velnonex.Data {
    using System;

    public class DataChangeTag {
        private PrimaryDataStatus _status;
        private int _updateCount;
        private String _errorMessage;

        public DataChangeTag Copy() {
            DataChangeTag t = new DataChangeTag();
            t.Let(this);
            return t;
        }
        
        public PrimaryDataStatus Status { get { return _status; } }
        public String ErrorMessage { get { return _errorMessage; } }
        public bool IsOK { get { return _status == PrimaryDataStatus.OK; } }
        public bool IsError { get { return _status == PrimaryDataStatus.Error; } }
        public bool IsInitialOrPreparing { get { return _status == PrimaryDataStatus.Initial || _status == PrimaryDataStatus.Preparing; } }
        
        public void Increment() {
            _updateCount++;
        }

        public void Let(DataChangeTag t) {
            this._status = t._status;
            this._updateCount = t._updateCount;
            this._errorMessage = t._errorMessage;
        }
        /// <summary>
        /// Changing status restarts the update count, so a tag incremented twice and then set to OK
        /// has count 0.
        /// </summary>
        public void SetStatus(PrimaryDataStatus st) {
            _status = st;
            _updateCount = 0;
        }
        /// <summary>
        /// The message stays set after a later SetStatus, since only this method writes it.
        /// </summary>
        public void SetErrorStatus(String message) {
            _status = PrimaryDataStatus.Error;
            _updateCount = 0;
            _errorMessage = message;
        }
        /// <summary>
        /// Error tags with different messages but equal counts compare equal.
        /// </summary>
        public bool Equals(DataChangeTag s) {
            return (s._status == this._status && s._updateCount == this._updateCount);
        }
    }

}
