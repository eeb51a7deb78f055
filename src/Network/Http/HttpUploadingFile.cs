/*
 * Holds one file part for a multipart POST: the form field name, the file name written into
 * Content-Disposition, and the whole content as bytes. The path constructor reads the local file
 * into memory at once, so later changes on disk are not seen. It also keeps the path exactly as
 * given as FileName, and Client sends that string as the filename. The byte constructor stores the
 * caller's array itself, so later edits to that array are sent. Client writes Data verbatim under
 * an application/octet-stream part.
 */
using System.IO;

namespace FSLib.Network.Http {
    /// <summary>
    ///     HTTP POST 请求中附带的文件
    /// </summary>
    public class HttpUploadingFile {
        private string fileName;
        private string fieldName;
        private byte[] data;

        /// <summary>
        ///     获取或设置本地文件名
        /// </summary>
        public string FileName {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        ///     获取或设置HTTP请求中的字段名
        /// </summary>
        public string FieldName {
            get { return fieldName; }
            set { fieldName = value; }
        }

        /// <summary>
        ///     获取或设置数据流
        /// </summary>
        public byte[] Data {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        ///     附加文件
        /// </summary>
        /// <param name="fileName">本地文件名</param>
        /// <param name="fieldName">http请求中的字段名</param>
        public HttpUploadingFile(string fileName, string fieldName) {
            this.fileName = fileName;
            this.fieldName = fieldName;
            // FileShare.ReadWrite lets the file be opened even while other handles are writing to
            // it.
            using(FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                //获得文件长度
                byte[] d = new byte[stream.Length];
                //读取文件到缓冲区
                int read = 0, n;
                // Read may return fewer bytes than asked, so the loop repeats until the buffer is
                // full. If the file shrinks meanwhile, the loop stops at end of file and the
                // remaining tail stays zero.
                while(read < d.Length && (n = stream.Read(d, read, d.Length - read)) > 0)
                    read += n;
                //赋值
                this.data = d;
            }
        }

        /// <summary>
        ///     附加文件
        /// </summary>
        /// <param name="data">流</param>
        /// <param name="fileName">名称</param>
        /// <param name="fieldName">HTTP名称</param>
        public HttpUploadingFile(byte[] data, string fileName, string fieldName) {
            this.data = data;
            this.fileName = fileName;
            this.fieldName = fieldName;
        }
    }
}
