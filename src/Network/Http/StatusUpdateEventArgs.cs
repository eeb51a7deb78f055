/*
 * Immutable progress snapshot that Client.GetBytes raises after each chunk: the bytes buffered so
 * far and the response Content-Length, which is -1 when none is sent.
 */
using System;

namespace FSLib.Network.Http {
    public class StatusUpdateEventArgs : EventArgs {
        private readonly int bytesGot;
        private readonly int bytesTotal;

        public StatusUpdateEventArgs(int got, int total) {
            this.bytesGot = got;
            bytesTotal = total;
        }

        public int BytesGot {
            get { return bytesGot; }
        }

        public int BytesTotal {
            get { return bytesTotal; }
        }
    }
}
