/*
 * Issues upload ids and writes uploaded bytes into a per-id directory, through static methods
 * exposed as WMI tasks. A client calls getUploadId first, which derives an id from the clock and
 * creates the directory that AMCommFun.getUploadPath maps it to. It then calls uploadFile with
 * that id, one or more times per file, and each call appends a chunk. The only shared state is
 * lastUploadId, guarded by uploadIdLock, which keeps ids issued within this process distinct. Both
 * methods report status through the uint return value and an out error message.
 */
using System;
using System.Management.Instrumentation;
using System.IO;
using System.Threading;
using CALTETIX.TELTELOR.AM.Common;


namespace CALTETIX.TELTELOR.AM.Provider
{
    [ManagementEntity]
    public class TALBEZO_FileTransfer
    {
        private static readonly object uploadIdLock = new object();
        /// <summary>
        /// Last id handed out. It starts null, so the first call never waits.
        /// </summary>
        private static String lastUploadId;
        /// <summary>
        /// getUploadId:%TelteLorAM% get uploadId for uploading file.
        /// </summary>
        [ManagementTask]
        public static uint getUploadId(out String uploadId,out String errorMessage)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE,
                    typeof(TALBEZO_FileTransfer).ToString() + "#getUploadId:\tAccessed Start...");

            // The id comes from the local clock; a request whose id formats to the same value as
            // the previously issued one waits until the clock gives a new value.
            DateTime now= DateTime.Now;

            try
            {
                // The lock makes the compare-and-store on lastUploadId atomic, so two concurrent
                // callers cannot both receive the same formatted value.
                lock (uploadIdLock)
                {
                    uploadId = now.ToString(ExpMGConst.UPLOADID_FORMAT);
                    while (uploadId == lastUploadId)
                    {
                        // Sleep(0) yields the time slice rather than spinning hard. The loop ends
                        // only when the clock has moved far enough to change the formatted string.
                        Thread.Sleep(0);
                        now = DateTime.Now;
                        uploadId = now.ToString(ExpMGConst.UPLOADID_FORMAT);
                    }
                    lastUploadId = uploadId;
                }
            }catch(Exception e){
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                           e.GetType().ToString() + " Occurs:\t" + e.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,e.StackTrace);
                errorMessage=AMCommVar.ERR_INNER;
                // The id is cleared so that a failed call hands back nothing usable.
                uploadId= string.Empty;
				return Result.SC_NG;
			}
			// The directory is created outside the lock; because the ids are already distinct,
			// each caller creates its own directory.
			String path=AMCommFun.getUploadPath(uploadId);
			if(!Directory.Exists(path))
            {
				try
                {
					Directory.CreateDirectory(path);
				}catch(Exception e){
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                      e.GetType().ToString() + " Occurs:\t" + e.Message);
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,e.StackTrace);
                    errorMessage=AMCommVar.ERROR_CREATING_DIR;
                    // The new id stays in uploadId and in lastUploadId even though the call fails.
                    return Result.SC_NG;
				}
			}
            errorMessage = Result.ERROR_SUCCESS;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE,
                   typeof(TALBEZO_FileTransfer).ToString() + "#getUploadId:\tAccessed end...");
            return Result.SC_OK;
        }
        /// <summary>
        /// uploadFile:%TelteLorAM% upload file to AM Server.
        /// </summary>
        [ManagementTask]
		public static uint uploadFile(String uploadId, String fileName, uint contentSize, Byte[] content,out String errorMessage)
        {
            uint ret = Result.SC_OK;
            
            errorMessage = Result.ERROR_SUCCESS;
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE,
                   typeof(TALBEZO_FileTransfer).ToString() + "#uploadFile:\tAccessed Start...");

			// uploadId is checked against the length of the format string itself. contentSize must
			// be nonzero, within MAX_UPLOAD_CONTENT_LENGTH and no larger than content. For
			// example, 100 with a 120-byte array passes and writes the first 100 bytes, while 100
			// with a 50-byte array is rejected.
			if(uploadId == null || fileName==null ||
                    uploadId.Length != ExpMGConst.UPLOADID_FORMAT.Length ||
                    contentSize == 0  || content == null ||
                    (uint)content.Length < contentSize ||
                    contentSize >ExpMGConst.MAX_UPLOAD_CONTENT_LENGTH)
            {

                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                           typeof(TALBEZO_FileTransfer).ToString() + "#uploadFile:\t" +
                           AMCommVar.ERROR_INVALID_PARAMETER + "\tuploadId=" + uploadId +
                           "\tfileName=" + fileName + "\tcontentSize=" + contentSize);
                errorMessage=AMCommVar.ERROR_INVALID_PARAMETER;
                return Result.SC_NG ;
			}
            // fileName is appended as given, so it may hold subfolders or ".." segments; the check
            // below resolves them.
            String pathfile = AMCommFun.getUploadPath(uploadId)+ fileName; 		
            if (!isInsideUploadPath(uploadId, pathfile))
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                           typeof(TALBEZO_FileTransfer).ToString() + "#uploadFile:\t" +
                           AMCommVar.ERROR_INVALID_PARAMETER + "\tuploadId=" + uploadId +
                           "\tfileName=" + fileName + "\tcontentSize=" + contentSize);
                errorMessage=AMCommVar.ERROR_INVALID_PARAMETER;
                return Result.SC_NG ;
            }
			FileStream fs = null;
			BinaryWriter bw = null;
			try {
			    // Append creates the file if it is absent and otherwise writes at its end, so
			    // chunks build the file in call order, and repeating a call writes those bytes
			    // again.
			    fs = new FileStream(pathfile, FileMode.Append);
                bw = new BinaryWriter(fs);
				bw.Write(content,0,(int)contentSize);
                bw.Flush();
			} catch(Exception e) {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,
                           e.GetType().ToString() + " Occurs:\t" + e.Message);
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR,e.StackTrace);
                errorMessage=AMCommVar.ERROR_WRITING_FILE;
                ret = Result.SC_NG;
			} finally {
                if (bw != null)
                {
                    // Closing the writer also closes fs, and closing fs afterwards has no further
                    // effect.
                    bw.Close();
                }
                if (fs != null)
                {
			        fs.Close();
                }
			}
            Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE,
                          typeof(TALBEZO_FileTransfer).ToString() + "#uploadFile:\tAccessed end...");
			return ret;
        }

        /// <summary>
        /// Returns true only when pathfile resolves to a location strictly below the upload
        /// directory of uploadId.
        /// </summary>
        private static bool isInsideUploadPath(String uploadId, String pathfile)
        {
            // Rejects ids with characters not allowed in file names, or ids made only of dots and
            // spaces, which could name the parent or the same directory.
            if (uploadId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ||
                uploadId.Trim('.', ' ').Length == 0)
            {
                return false;
            }
            try
            {
                String basePath = Path.GetFullPath(AMCommFun.getUploadPath(uploadId));
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    basePath += Path.DirectorySeparatorChar;
                }
                String fullPath = Path.GetFullPath(pathfile);
                // The length test excludes the directory itself, as when fileName is empty. Case
                // is ignored in the comparison.
                return fullPath.Length > basePath.Length &&
                       fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Paths that GetFullPath cannot resolve are treated as outside.
                return false;
            }
        }
    }
}
