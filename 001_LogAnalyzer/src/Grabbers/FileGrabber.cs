/*
 * Follows a log file and passes each newly appended block of text to HandleNewString. StartGrab
 * resolves FileName to a file, or asks the user to pick one when it names a folder. It then opens
 * a shared read stream, picks a decoder from the Encoding setting and sets a FileSystemWatcher on
 * size changes. Each change runs FileChanged, which uses GetDiff to read and decode the bytes
 * between _lastReadPosition and the current end. The stream, read position and decoder are shared
 * by watcher event threads and StopGrab under _lockReadFile. StopGrab, also run by Dispose,
 * removes the watcher and closes the stream; FileName and Encoding live in Config.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;


using System.IO;

using LogAnalyzer.Grabbers.Dialogs;
using LogAnalyzer.Globalization;

namespace LogAnalyzer.Grabbers
{
    public class FileGrabber : GrabberBase
    {
        #region Contructor
        public FileGrabber() : base()
        {
            
        }
        #endregion

        #region Private attributes

        private bool _firstRead = true;
        /// <summary>
        /// Byte cap for the first read after each start: only the last this-many bytes of the file
        /// are shown. It is held in this field rather than in Config and set only by the config
        /// dialog; at 0 the first read starts at the file's end and shows nothing.
        /// </summary>
        private long _firstReadBufferSize;

        private FileSystemWatcher _fsWatcher;
        /// <summary>
        /// Byte offset up to which the file has been read and handed on; it moves by the number of
        /// bytes actually read.
        /// </summary>
        private long _lastReadPosition = 0;
        private FileStream _fs = null;
        private DateTime _lastUpdate = new DateTime(0);

        /// <summary>
        /// Set only when FileName is a folder and a file was picked in it; null otherwise, and
        /// reset at every start.
        /// </summary>
        private string _chosenFileName = null;

        private Encoding _enc;
        private Decoder _decoder;

        private object _lockReadFile = new object();
        #endregion



        #region Public IGrabber Members
        /// <summary>
        /// The dialog starts from the current settings; FileName, Encoding and the buffer size
        /// change only when it closes with OK.
        /// </summary>
        public override DialogResult ShowConfigDialog()
        {
            using (FileGrabberCfg fileGrab = new FileGrabberCfg())
            {
                if (!string.IsNullOrEmpty(FileName))
                {
                    fileGrab.FileName = FileName;
                }
                fileGrab.Encoding = Encoding;
                fileGrab.BufferSize = _firstReadBufferSize;

                DialogResult dr = fileGrab.ShowDialog();

                if (dr == DialogResult.OK)
                {
                    this.FileName = fileGrab.FileName;
                    this.Encoding = fileGrab.Encoding;
                    this._firstReadBufferSize = fileGrab.BufferSize;
                }
                return dr;
            }
        }

        protected override void StartGrab(bool isRestart)
        {

            #region Start preparation
            // A restart rereads from the beginning and clears the viewer; _firstRead is set below
            // in either case, so the buffer cap still applies to that reread.
            if (isRestart)
            {
                _lastReadPosition = 0;
                FireClearViewerEvent();
            }

            _chosenFileName = null;

            String filePath = "";
            // FileName may name a file or a folder; if it is neither, including the empty string
            // returned when the key is unset, an error box is shown and nothing opens.
            if (File.Exists(FileName))
            {
                filePath = Path.GetFullPath(FileName);
            }
            else if (Directory.Exists(FileName))
            {
                using (ChooseFileInFolder fd = new ChooseFileInFolder(FileName))
                {
                    // The user is asked to pick at every start; cancelling writes a notice to the
                    // viewer and leaves the grabber with no stream and no watcher.
                    if (fd.ShowDialog() == DialogResult.OK)
                    {
                        filePath = fd.FileName;
                        _chosenFileName = new FileInfo(filePath).Name;
                    }
                    else
                    {
                        HandleNewString(">>> No file selected, grabber didn't start!" + Environment.NewLine + Environment.NewLine);                        
                        return;
                    }
                                    
                }
            }
            else
            {
                MessageBox.Show(ResourceManager.Current.GetString("FILE_OR_FOLDER_NOT_FOUND"), ResourceManager.Current.GetString("ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
                
            }

            // The file is opened with FileShare.ReadWrite so the program writing the log can keep
            // appending, and is read synchronously. An existing stream is reused and is not reopened.
            if (_fs == null)
                _fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1, false);
            #endregion

            _firstRead = true;
            switch (Encoding)
            {
                case DataEncoding.ASCII:
                    _enc = System.Text.Encoding.ASCII;
                    break;
                case DataEncoding.BigEndianUnicode:
                    _enc = System.Text.Encoding.BigEndianUnicode;
                    break;
                case DataEncoding.Unicode:
                    _enc = System.Text.Encoding.Unicode;
                    break;
                case DataEncoding.UTF32:
                    _enc = System.Text.Encoding.UTF32;
                    break;
                case DataEncoding.UTF7:
                    _enc = System.Text.Encoding.UTF7;
                    break;
                case DataEncoding.UTF8:
                    _enc = System.Text.Encoding.UTF8;
                    break;
                case DataEncoding.Default:
                default:
                    _enc = System.Text.Encoding.Default;
                    break;
            }
            // A new decoder is made at each start, so bytes left pending from an earlier run are
            // not carried into this one.
            _decoder = _enc.GetDecoder();
        
            if (_fsWatcher == null)
            {
                // Splits at the last directory separator so the watcher watches the folder
                // filtered to that one file name.
                int posSlashFile = filePath.LastIndexOf(Path.DirectorySeparatorChar);
                // Example: "C:\logs\app.log" gives the folder "C:\logs" and the filter "app.log".
                string fsDir = filePath.Substring(0, posSlashFile);
                string fsFilter = filePath.Substring(posSlashFile+1);
                _fsWatcher = new FileSystemWatcher(fsDir, fsFilter);
                // Only size changes raise Changed, which suits a file that grows by appends.
                _fsWatcher.NotifyFilter = NotifyFilters.Size;
                _fsWatcher.EnableRaisingEvents = true;
                _fsWatcher.Changed += new FileSystemEventHandler(_fsWatcher_Changed);

                // Shows the existing content at once; after this, reads come only from size-change
                // events. When a watcher already exists, no read happens here.
                FileChanged();
            }


        }
        #endregion

    #region Property FileName
        /// <summary>
        /// Stored in Config under "fileGrabber.fileName"; returns an empty string when the key is
        /// unset.
        /// </summary>
        private string FileName
        {
            get
            {
                string file = "";
                if (Config.ContainsKey("fileGrabber.fileName"))
                {
                    file = Config["fileGrabber.fileName"];
                }
                return file;
            }
            set
            {
                if (Config.ContainsKey("fileGrabber.fileName"))
                {
                    Config.Remove("fileGrabber.fileName");
                }
                Config["fileGrabber.fileName"] = value;
            }
        }
        #endregion

        #region Property Encoding

        private DataEncoding Encoding
        {
            get
            {
                // UTF8 is used when the key is absent or its text is not a DataEncoding member
                // name; the parse error is swallowed.
                DataEncoding enc = DataEncoding.UTF8 ;
                if (Config.ContainsKey("fileGrabber.encoding"))
                {
                    try
                    {
                        enc = (DataEncoding)Enum.Parse(typeof(DataEncoding), Config["fileGrabber.encoding"]);
                    }
                    catch
                    {
                       
                    }
                }
                return enc;
            }
            set 
            {
                if (Config.ContainsKey("fileGrabber.encoding"))
                {
                    Config.Remove("fileGrabber.encoding");
                }
                Config["fileGrabber.encoding"] = value.ToString();
            }
        }
        #endregion

        #region Stop grabbing
        public override void StopGrab()
        {
            if (_fsWatcher != null)
            {
                // The watcher is disposed before the stream is closed, so no new size events are
                // raised during teardown.
                _fsWatcher.Dispose();
                _fsWatcher = null;
            }

            // Waits for a read under way, so the stream is never closed beneath it.
            lock (_lockReadFile)
            {
                if (_fs != null)
                {
                    _fs.Close();
                    _fs.Dispose();
                    _fs = null;
                }
            }
            
        }
#endregion

        #region Read file modification

        private void _fsWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            FileChanged();
        }

        private void FileChanged()
        {
            // Change events can arrive on several threads at once: one read and hand-on at a time.
            // An event that comes after StopGrab closed the file reads nothing.
            lock (_lockReadFile)
            {
                if (_fs != null)
                    HandleNewString(GetDiff());
            }
        }

        private string GetDiff()
        {
            // A file now shorter than the saved position was truncated or replaced, so reading
            // restarts at byte 0; for example, a 500-byte file after a read up to byte 8,000.
            if (_fs.Length < _lastReadPosition)
            {
                _lastReadPosition = 0;
            }

            if (_firstRead)
            {
                _firstRead = false;

                // Example: a 10,000-byte file with a 4,096-byte cap is read from byte 5,904; a
                // 3,000-byte file is read whole.
                if (_fs.Length - _lastReadPosition > _firstReadBufferSize)
                {
                    _lastReadPosition = _fs.Length - _firstReadBufferSize;
                }
            }
            _fs.Position = _lastReadPosition;
            // Everything from the saved position to the current end is read into one buffer. If
            // Read returns fewer bytes, the position below moves only by that count, and the rest
            // is read on the next event.
            int lenToRead = (int)(_fs.Length - _lastReadPosition);
            byte[] buff = new byte[lenToRead];
            int nbBytesRead = _fs.Read(buff, 0, lenToRead);


            // The decoder keeps the first bytes of a multi-byte character split across two reads
            // until the rest arrives.
            char[] chars = new char[_enc.GetMaxCharCount(nbBytesRead)];
            // GetMaxCharCount sizes the array for the worst case; only the count that GetChars
            // returns goes into the string.
            string str = new string(chars, 0, _decoder.GetChars(buff, 0, nbBytesRead, chars, 0));
            _lastReadPosition += nbBytesRead;

            return str;
        }
        #endregion

        /// <summary>
        /// Releases the watcher and the stream through StopGrab.
        /// </summary>
        public override void Dispose()
        {
            StopGrab();
        }


        /// <summary>
        /// Example: folder "C:\logs" with the picked file "app.log" gives "C:\logs\app.log"; a
        /// plain file path is shown as it was set.
        /// </summary>
        public override string TextForViewer
        {
            get
            {
                if (_chosenFileName != null)
                {
                    return Path.Combine(FileName, _chosenFileName);
                }
                else
                {
                    return FileName;
                }
            }
        }
    }
}
