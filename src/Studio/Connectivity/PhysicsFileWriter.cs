/*
 * Writes a physics file in the binary format. A header comes first: the start command, version 1,
 * the file type, the extension-header start command, the output of each extension header writer,
 * and the end command. The body follows, written by the writer that PhysicsWriterMap selects for
 * the file's runtime type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Studio.Common.IO;
using UnityEngine;
using Zenject;

namespace Studio.Connectivity
{
    public class PhysicsFileWriter
    {
        private readonly PhysicsWriterMap _writerMap;
        private readonly List<IPhysicsFileExtensionHeaderWriter> _extensionHeaderWriterList;

        public PhysicsFileWriter(PhysicsWriterMap writerMap, [InjectOptional] List<IPhysicsFileExtensionHeaderWriter> extensionHeaderWriterList)
        {
            _writerMap = writerMap;
            _extensionHeaderWriterList = extensionHeaderWriterList;
        }

        public void WriteToFile(PhysicsFile file, string filePath)
        {
            // A null or empty path returns without writing anything.
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            // An existing file is truncated and a missing one is created, in both cases with write
            // access only, so old bytes never trail the new content.
            using (var stream = File.Exists(filePath) ? File.Open(filePath,
            FileMode.Truncate, FileAccess.Write) : File.Open(filePath,
                FileMode.Create, FileAccess.Write))
            using (var writer = new LittleEndianBinaryWriter(stream))
            {
                WriteHeaders(file, writer);
                _writerMap.GetPhysicsWriter(file.GetType()).WriteToBinary(file, writer);
            }
        }

        private void WriteHeaders(PhysicsFile file, BinaryWriter writer)
        {
            // This defines the new file format start command
            writer.Write(Constants.PhysicsFile.s_HeaderStartCommand);
            // This is our serialization version
            writer.Write(1);
            // This is the file type
            writer.Write((int) file.FileType);

            writer.Write(Constants.PhysicsFile.s_ExtensionHeadersStartCommand);

            // The try block wraps the whole loop, so an exception in one writer is logged and the
            // remaining writers are skipped. The end command is still written afterwards, and any
            // bytes the failing writer had already written stay in the stream.
            try
            {
                for (int i = 0; i < _extensionHeaderWriterList.Count; i++)
                {
                    _extensionHeaderWriterList[i].WriteHeader(file, writer);
                }
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("Extension writer failed to write:{0}", e));
            }
            writer.Write(Constants.PhysicsFile.s_HeaderEndCommand);
        }
    }
}
