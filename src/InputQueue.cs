/*
 * Holds a process-wide list of file paths gathered from folders and hands them out one at a time,
 * in the order they were found. collect appends to the shared list and may be called more than
 * once. next removes and returns the oldest entry while holding a lock on the list, and returns
 * null once the list is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace ValdeVo.Sample
{
    public static class InputQueue
    {
        private static List<String> inputFiles = new List<String>();

        public static void collect(string inputFolder)
        {
            string [] inputqueue_files = Directory.GetFiles(inputFolder);
            foreach(string file in inputqueue_files)
            {
                // Keeps only file names holding a "." after the first character.
                if (File.Exists(file) && Path.GetFileName(file).IndexOf(".")>0)
                { 
                    inputFiles.Add(file);
                    Console.WriteLine("enqueued " + file);
                }
            }
        }

        public static int size()
        {
            return inputFiles.Count;
        }

        public static String next()
        {
            Monitor.Enter(inputFiles);
            try
            {
                if (inputFiles.Count == 0) 
                    return null;

                String result = inputFiles[0];
                inputFiles.RemoveAt(0);
                return result;
            }
            finally
            {
                Monitor.Exit(inputFiles);
            }
        }
    }

}
