using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
namespace Web3Tool.FunClass
{
    public class FileHelper
    {
        /// <summary>
        /// Appends one line to fileName, creating the file if absent. Failures such as a missing
        /// directory or a locked file are caught and printed to the console, so callers never see
        /// an exception.
        /// </summary>
        public static void FileWriterLine(string fileName, string line)
        {
            try
            {
                FileStream f = new FileStream(fileName, FileMode.Append, FileAccess.Write);
                StreamWriter m_streamWriter = new StreamWriter(f);
                m_streamWriter.WriteLine(line);
                m_streamWriter.Flush();
                m_streamWriter.Close();

            } catch(Exception ee)
            {
                Console.WriteLine(ee.Message, ee.InnerException);
            }
        }


        /// <summary>
        /// Replaces fileName with the binary-serialized graph of ob. The object's type must be
        /// serializable, and exceptions reach the caller.
        /// </summary>
        public static void WriterSerialize(string fileName, object ob)
        {

            using (FileStream fileStream = new FileStream(fileName, FileMode.Create))
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(fileStream, ob);
            }



        }

        /// <summary>
        /// Replaces the whole file with version, written without a trailing newline.
        /// </summary>
        public static void WriterVersionData(string fileName, string version)
        {
            FileStream f = new FileStream(fileName, FileMode.Create);
            StreamWriter m_streamWriter = new StreamWriter(f);
            m_streamWriter.Write(version);
            m_streamWriter.Close();

        }

        /// <summary>
        /// Returns null for an empty file. A missing file throws from FileMode.Open instead of
        /// returning null.
        /// </summary>
        public static object ReadSerialize(string fileName)
        {

            using (FileStream fileStream = new FileStream(fileName, FileMode.Open))
            {
                if (fileStream.Length > 0)
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    object ob = binaryFormatter.Deserialize(fileStream);
                    return ob;
                }
            }
            return null;


        }

        /// <summary>
        /// Writes to path/log/yyyy-MM-dd_CoinFuture.log, one file per local day. The "yyyy-MM-dd
        /// HH:mm:ss" stamp is joined to line with no separator. All failures, including directory
        /// creation, are swallowed.
        /// </summary>
        public static void WriteLog(string path, string line)
        {
            try
            {
                path = Path.Combine(path, "log");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // Now is read twice, so a write at midnight can land in one day's file with the
                // next day's stamp.
                string timeStr = System.DateTime.Now.ToString("yyyy-MM-dd");
                FileHelper.FileWriterLine(Path.Combine(path, timeStr + "_CoinFuture.log"), "" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + line);
            }
            catch (Exception e)
            {
            }



        }



        /// <summary>
        /// Same as the overload above, but the file is yyyy-MM-dd_{name}.log. A name with
        /// characters invalid in file names makes the write fail silently.
        /// </summary>
        public static void WriteLog(string path, string name, string line)
        {
            try
            {
                path = Path.Combine(path, "log");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                string timeStr = System.DateTime.Now.ToString("yyyy-MM-dd");
                FileHelper.FileWriterLine(Path.Combine(path, timeStr + "_" + name + ".log"), "" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + line);
            }
            catch (Exception e)
            {
            }
        }


        /// <summary>
        /// One file per day, yyyyMMdd_AirDrop.txt, with no timestamp added. Unlike WriteLog, errors
        /// from directory creation reach the caller, while write errors are still swallowed inside
        /// FileWriterLine. The four methods below follow the same pattern.
        /// </summary>
        public static void WriteAirDrop(string path, string line)
        {

            path = Path.Combine(path, "AirDrop");

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string timeStr = System.DateTime.Now.ToString("yyyyMMdd");
            FileHelper.FileWriterLine(Path.Combine(path, timeStr + "_AirDrop.txt"), "" + line);

        }


        public static void WriteAddLiquidity(string path, string line)
        {

            path = Path.Combine(path, "AddLiquidity");

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string timeStr = System.DateTime.Now.ToString("yyyyMMdd");
            FileHelper.FileWriterLine(Path.Combine(path, timeStr + "_AddLiquidity.txt"), "" + line);




        }


        public static void WriteAddInput(string path, string line)
        {

            path = Path.Combine(path, "Input");

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string timeStr = System.DateTime.Now.ToString("yyyyMMdd");
            FileHelper.FileWriterLine(Path.Combine(path, timeStr + "_Input.txt"), "" + line);

        }

        public static void WriteAddSignature(string path, string line)
        {

            path = Path.Combine(path, "Signature");

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string timeStr = System.DateTime.Now.ToString("yyyyMMdd");
            FileHelper.FileWriterLine(Path.Combine(path, timeStr + "_Signature.txt"), "" + line);

        }


        public static void WriteAddClipSwap(string path, string line)
        {

            path = Path.Combine(path, "ClipSwap");

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string timeStr = System.DateTime.Now.ToString("yyyyMMdd");
            FileHelper.FileWriterLine(Path.Combine(path, timeStr + "_ClipSwap.txt"), "" + line);

        }

        /// <summary>
        /// Deletes bottom-up: files, then subfolders recursively, then dir itself, because
        /// Directory.Delete without the recursive flag fails on a non-empty folder. Errors are
        /// swallowed, so a locked file can leave the tree partly deleted with no report.
        /// </summary>
        public static void DeleteFolder(string dir)
        {
            try
            {
                if (Directory.Exists(dir)) //如果存在这个文件夹删除之 
                {
                    foreach (string d in Directory.GetFileSystemEntries(dir))
                    {
                        // Any entry that is not a file is treated as a directory.
                        if (File.Exists(d))
                        {
                            File.Delete(d);//直接删除其中的文件  
                        }
                        else
                        {
                            DeleteFolder(d);////递归删除子文件夹
                        }
                    }
                    Directory.Delete(dir);
                }
            }
            catch (Exception E)
            {
            }


        }


        /// <summary>
        /// Copies sourceDire into destDire recursively, overwriting existing files. It does nothing
        /// unless both folders already exist. Subfolders of destDire are created as needed. When
        /// backupsDire is given, each file about to be overwritten is first copied there under the
        /// same relative path.
        /// </summary>
        public static void CopyDireToDire(string sourceDire, string destDire, string backupsDire = null)
        {
            if (Directory.Exists(sourceDire) && Directory.Exists(destDire))
            {

                DirectoryInfo dir = new DirectoryInfo(sourceDire);
                FileInfo[] files = dir.GetFiles();
                // 参数依次是：拷出来的路径，拷进去的路径
                //  copy
                foreach (FileInfo f in files)
                {
                    string filePath = f.FullName;
                    // The target path is built by text replacement, so sourceDire must match the
                    // start of FullName exactly, in casing and separators. Replace also
                    // substitutes every later occurrence of that text in the path.
                    string toPath = filePath.Replace(sourceDire, destDire);
                    if (backupsDire != null)
                    {
                        // A backup is made only when an existing file will be overwritten. The
                        // backup folder for this level is created at that point, so levels with no
                        // overwrites get no backup folder.
                        if (File.Exists(toPath))
                        {
                            //先备份原文件
                            Directory.CreateDirectory(backupsDire);
                            string backupPath = toPath.Replace(destDire, backupsDire);
                            File.Copy(toPath, backupPath, true);
                        }

                    }
                    File.Copy(filePath, toPath, true);//直接覆盖

                }

                //  如果有子文件夹 递归复制
                DirectoryInfo[] secondDir = dir.GetDirectories();
                foreach (DirectoryInfo d in secondDir)
                {
                    string path = d.FullName;
                    string toPath = path.Replace(sourceDire, destDire);
                    string backupPath = null;
                    if (backupsDire != null)
                    {
                        backupPath = path.Replace(sourceDire, backupsDire);
                    }

                    // The recursive call does nothing unless its destination exists, so the folder
                    // is created first.
                    Directory.CreateDirectory(toPath);
                    CopyDireToDire(path, toPath, backupPath);
                }

            }

        }
    }
}
