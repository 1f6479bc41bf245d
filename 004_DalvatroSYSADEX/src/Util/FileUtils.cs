/*
 * Finds files along a delimited directory list (the PATH variable by default), resolves
 * semicolon-separated file lists to existing paths, and extracts embedded assembly resources to
 * disk, expanding zip resources entry by entry. It also loads and saves text files as lines.
 * FindFile supplies FixFileList's last lookup step, and copying and line handling are passed on to
 * StreamUtils. Deletion comes in an immediate form and a delayed form that waits on a separate
 * thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Dalvatro.SYSADEX.Common;

namespace Dalvatro.SYSADEX.Util
{
    public static class FileUtils
    {
        /// <summary>
        /// This method is <b>OBSOLETE</b> because it is a bad programming practice to concatenate file paths "manually". Use the Path.Combine method instead. 
        /// </summary>
        [Obsolete("Utilize o método Combine de System.IO.Path para combinar caminhos de arquivos", true)]
        public static string AddSlash(string asPath)
        {
            // An empty path comes back unchanged, and a separator is only added when the last
            // character is not already one. The true flag on Obsolete makes every call a compile
            // error.
            if (asPath.Length > 0)
                if (asPath[asPath.Length - 1] != Path.DirectorySeparatorChar)
                    asPath += Path.DirectorySeparatorChar;
            return asPath;
        }

        public static string SystemPath
        {
            get
            {
                // PATH is read on each access, so later changes to this process's PATH are seen by
                // later searches.
                return Environment.GetEnvironmentVariable("PATH");
            }
        }

        public static string FindFile(String asFileName)
        {
            return FindFile(asFileName, SystemPath, Path.PathSeparator.ToString());
        }

        public static string FindFile(String asFileName, String asPaths)
        {
            return FindFile(asFileName, asPaths, Path.PathSeparator.ToString());
        }

        /// <summary>
        /// Tries each directory in list order and returns the first combined path that exists, or
        /// null when none does. Example: with the list "C:\a;C:\b" and the file only in C:\b, the
        /// result is "C:\b\x.dll".
        /// </summary>
        public static string FindFile(String asFileName, String asPaths, String asDelimiter)
        {
            StringTokenizer loTokenizer = new StringTokenizer(asPaths, asDelimiter);
            foreach (string lsPath in loTokenizer)
            {
                String lsTemp = lsPath;

                // A quoted entry loses its first and last characters, so the entry "C:\Program
                // Files" written with quotes becomes C:\Program Files.
                if (lsTemp.StartsWith("\""))
                    lsTemp = lsPath.Substring(1, lsPath.Length - 2);
                lsTemp = Path.Combine(lsTemp, asFileName);
                if (File.Exists(lsTemp))
                    return lsTemp;
            }
            return null;
        }

        public static string[] FindAllPaths(string asFileName, FindAllPathsCallback aoCallback)
        {
            return FindAllPaths(asFileName, SystemPath, Path.PathSeparator.ToString(), aoCallback);
        }

        /// <summary>
        /// Runs the same scan as FindFile but collects every directory that holds the file. For
        /// each hit, aoCallback gets the full path and the bare name before the path is stored. No
        /// hit yields an empty array, not null.
        /// </summary>
        public static string[] FindAllPaths(string asFileName, string asPaths, string asDelimiter, FindAllPathsCallback aoCallback)
        {
            List<String> locFilePaths = new List<String>();
            StringTokenizer loTokenizer = new StringTokenizer(asPaths, asDelimiter);
            foreach (string lsPath in loTokenizer)
            {
                String lsTemp = lsPath;

                if (lsTemp.StartsWith("\""))
                    lsTemp = lsPath.Substring(1, lsPath.Length - 2);
                lsTemp = Path.Combine(lsTemp, asFileName);
                if (File.Exists(lsTemp))
                {
                    if (aoCallback != null)
                        aoCallback(lsTemp, asFileName);

                    locFilePaths.Add(lsTemp);
                }
            }
            return locFilePaths.ToArray();
        }

        /// <summary>
        /// For each ';'-separated entry, tries up to three candidates and keeps the first that
        /// exists: the entry resolved as a full path, the bare file name in the current directory,
        /// then the bare name searched along PATH. Entries found nowhere are dropped, and the rest
        /// are joined with ';'.
        /// </summary>
        public static String FixFileList(String asFileList)
        {
            int liState = 1;
            bool lbFound = false;
            String lsFile = null;
            FileInfo loFile;
            String lsResult = "";
            String[] lccFiles = asFileList.Split(';');

            for (int i = 0; i < lccFiles.Length; i++)
            {
                loFile = new FileInfo(lccFiles[i]);
                liState = 1;
                lbFound = false;
                // liState is advanced before the existence check, so the loop stops after case 3
                // even when nothing was found.
                while ((!lbFound) && (liState <= 3))
                {
                    switch (liState)
                    {
                        case 1:
                            lsFile = loFile.FullName;
                            break;
                        case 2:
                            // Unlike case 1, this drops any directory part, so "lib\a.dll" is also
                            // looked for as a.dll directly in the current directory.
                            lsFile = Path.Combine(Environment.CurrentDirectory, loFile.Name);
                            break;
                        case 3:
                            // FindFile returns null when PATH has no match, and the null check
                            // below treats that as not found.
                            lsFile = FindFile(loFile.Name);
                            break;
                    }

                    liState++;
                    lbFound = (lsFile != null) && (File.Exists(lsFile));

                }

                if (lbFound)
                    lsResult += lsFile + ";";
            }

            // Removes the trailing ';' left by the loop. Example: "a.dll;none.txt", run in C:\work
            // where only a.dll exists, gives "C:\work\a.dll"; with nothing found the result is an
            // empty string.
            if (lsResult != "")
                lsResult = lsResult.Substring(0, lsResult.Length - 1);
            return lsResult;
        }

        /// <summary>
        /// Resource names are prefixed with the assembly's default namespace, or "Dalvatro." plus the
        /// assembly name when none is declared.
        /// </summary>
        public static List<String> UnpackFiles(Assembly aoAssembly, String asDestPath, System.Collections.IList asFileNames)
        {
            String lsNamespace = Dalvatro.SYSADEX.Common.DefaultNamespaceAttribute.GetDefaultNamespace(aoAssembly);
            if (lsNamespace == null)
                lsNamespace = "Dalvatro." + aoAssembly.GetName().Name;
            return UnpackFiles(aoAssembly, lsNamespace, asDestPath, asFileNames);
        }

        /// <summary>
        /// Each name becomes the resource asNamespace + "." + name, or the name alone when
        /// StringUtils.IsEmpty reports no namespace. The returned list holds every file path
        /// written, in order. Existing files at those paths are overwritten, because
        /// FileMode.Create truncates them.
        /// </summary>
        public static List<String> UnpackFiles(Assembly aoAssembly, String asNamespace, String asDestPath, System.Collections.IList asFileNames)
        {
            List<String> locList = new List<String>();
            foreach (String lsFileName in asFileNames)
            {
                String lsResourceName = StringUtils.IsEmpty(asNamespace) ? lsFileName : asNamespace + "." + lsFileName;
                // GetManifestResourceStream returns null for an unknown name, which ends the whole
                // call with a NullReferenceException naming the resource; files unpacked before it
                // stay on disk.
                using (Stream s = aoAssembly.GetManifestResourceStream(lsResourceName))
                {
                    if (s != null)
                    {
                        // Any resource whose name ends in "zip" is treated as a zip archive: each
                        // file entry is written under asDestPath by its entry name, and directory
                        // entries are skipped.
                        if (lsResourceName.EndsWith("zip"))
                        {
                            ZipEntry theEntry;
                            ZipInputStream lsZip = new ZipInputStream(s);
                            while ((theEntry = lsZip.GetNextEntry()) != null)
                            {
                                if (theEntry.IsFile)
                                {
                                    String loPath = Path.Combine(asDestPath, theEntry.Name);
                                    locList.Add(loPath);
                                    using (FileStream lsStream = new FileStream(loPath, FileMode.Create))
                                    {
                                        // ZipInputStream yields only the current entry's data, so
                                        // the copy stops at the end of that entry.
                                        StreamUtils.Copy(lsZip, lsStream);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A plain resource is written under its file name, without the
                            // namespace prefix.
                            String loPath = Path.Combine(asDestPath, lsFileName);
                            locList.Add(loPath);
                            using (FileStream lsStream = new FileStream(loPath, FileMode.Create))
                            {
                                StreamUtils.Copy(s, lsStream);
                            }
                        }

                    }
                    else
                        throw new NullReferenceException("Resource not found: " + lsResourceName);
                }
            }
            return locList;
        }

        public static List<String> LoadTextFile(string asFileName)
        {
            return LoadTextFile(new FileInfo(asFileName));
        }

        public static List<String> LoadTextFile(FileInfo aoFile)
        {
            // OpenText reads the file as UTF-8, and each line, empty ones included, becomes one
            // entry.
            using (StreamReader lsReader = aoFile.OpenText())
            {
                return StreamUtils.LoadStringList(lsReader);
            }
        }

        public static void SaveTextFile(string asFileName, ICollection<String> aoLines, bool abAppend)
        {
            SaveTextFile(new FileInfo(asFileName), aoLines, abAppend);
        }

        /// <summary>
        /// Without append, the old file is deleted first, so opening with FileMode.Append creates a
        /// fresh file. With append, lines go after the existing content, and a missing file is
        /// created.
        /// </summary>
        public static void SaveTextFile(FileInfo aoFile, ICollection<String> aoLines, bool abAppend)
        {
            if (aoFile.Exists && !abAppend)
                aoFile.Delete();

            using (StreamWriter lsWriter = new StreamWriter(aoFile.Open(FileMode.Append, FileAccess.Write)))
            {
                StreamUtils.SaveStringList(lsWriter, aoLines);
            }
        }

        public static void SaveTextFile(string asFileName, String asText, bool abAppend)
        {
            SaveTextFile(new FileInfo(asFileName), asText, abAppend);
        }

        /// <summary>
        /// Uses the same delete-then-append scheme as the line overload, writing asText as given
        /// with no line break added.
        /// </summary>
        public static void SaveTextFile(FileInfo aoFile, String asText, bool abAppend)
        {
            if (aoFile.Exists && !abAppend)
                aoFile.Delete();

            using (StreamWriter lsWriter = new StreamWriter(aoFile.Open(FileMode.Append, FileAccess.Write)))
            {
                lsWriter.Write(asText);
            }
        }

        public static String GetCodeBaseAbsolutePath(Assembly aoAssembly)
        {
            Uri loFileUri = new Uri(aoAssembly.CodeBase);
            FileInfo loFile = new FileInfo(loFileUri.LocalPath);
            return loFile.Directory.FullName;
        }

        public static String GetCodeBaseAbsolutePath()
        {
            // Uses the assembly that contains FileUtils.
            return GetCodeBaseAbsolutePath(typeof(FileUtils).Assembly);
        }

        public static void DeleteFile(String asPath)
        {
            // A missing file is not an error; nothing happens.
            if(File.Exists(asPath))
            {
                try
                {
                    File.Delete(asPath);
                }
                catch(IOException loException)
                {
                    throw loException;
                }
            }
        }

        /// <summary>
        /// Returns at once; the deletion runs on a new thread after asMilisecondsDelay
        /// milliseconds, 30 seconds by default. That thread is a foreground thread, so the process
        /// does not exit until it has slept and finished. abThrowException decides both whether a
        /// failure to start the thread is rethrown here and whether a failed deletion is logged.
        /// </summary>
        public static void DelayedDeleteFile(String asPath, int asMilisecondsDelay = 30000, bool abThrowException = false)
        {
            try
            {
                System.Threading.Thread loThread = new Thread(() => {
                    Thread.Sleep(asMilisecondsDelay);

                    try
                    {
                        // Existence is checked after the wait, so a file removed in the meantime
                        // causes no error.
                        if (File.Exists(asPath))
                            File.Delete(asPath);
                    }
                    catch (Exception loException)
                    {
                        // The caller has returned by now, and a throw on this worker thread would
                        // end the process, so the failure is logged instead.
                        if (abThrowException)
                            Logger.Log(typeof(FileUtils)).Error(asPath, loException);
                    }

                });

                loThread.Start();
            }
            catch (Exception loException)
            {
                if (abThrowException)
                    throw loException;
            }
        }
    }
}
