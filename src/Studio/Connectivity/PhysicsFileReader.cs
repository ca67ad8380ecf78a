/*
 * Opens a physics file from a stream and chooses how to parse it. If the stream begins with the
 * header start command, it is the binary format: a version int and a file-type int follow, then
 * extension headers up to the end command, and the file type selects a reader from
 * PhysicsFileReaderMap. Otherwise the path extension decides: ".conn" is read as version 0 binary
 * connectivity data, and ".col" is read again from position 0 as text lines of collider data. On
 * success the file receives its path and name, the extension headers act on it, and it is marked
 * ReadOnly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Studio.Common.IO;
using UnityEngine;
using Zenject;

namespace Studio.Connectivity
{
    public class PhysicsFileReader
    {
        private readonly PhysicsFileReaderMap _readerMap;
        private readonly List<IPhysicsFileExtensionHeaderReader> _extensionHeaderReaderList;

        public PhysicsFileReader(PhysicsFileReaderMap readerMap, [InjectOptional] List<IPhysicsFileExtensionHeaderReader> extensionHeaderReaderList)
        {
            _readerMap = readerMap;
            _extensionHeaderReaderList = extensionHeaderReaderList;
        }

        /// <summary>
        /// Returns false for a null stream, an unrecognised extension, a type with no registered
        /// reader, or a failed parse. On the early exits, file is null.
        /// </summary>
        public bool TryReadFile(Stream stream, string path, out PhysicsFile file)
        {
            file = null;
            if (stream == null)
            {
                return false;
            }

            // Check if its a v1+ format by checking for the initial start command
            using (var reader = new LittleEndianBinaryReader(stream))
            {
                BinaryReaderData binaryReaderData = null;
                StringReaderData stringReaderData = null;
                IPhysicsFileReader fileReader;
                List<IPhysicsFileExtensionHeader> extensionHeaders = null;

                // Check if the new v1 file header is present
                if (IsNewBinaryFormat(reader))
                {
                    // The start command has already been consumed by IsNewBinaryFormat. The
                    // version and type follow in the same order that
                    // PhysicsFileWriter.WriteHeaders writes them.
                    PhysicsFileHeader fileInfo = ReadFileInfo(reader);
                    binaryReaderData = new BinaryReaderData(fileInfo.SerializationVersion, reader);
                    extensionHeaders = ReadInExtensionHeaders(binaryReaderData);
                    fileReader = _readerMap.GetPhysicsFileReader(fileInfo.FileType);
                }
                else // Its an old format
                {
                    // Attempt to get the type from the extension
                    string ext = Path.GetExtension(path);
                    switch (ext)
                    {
                        case ".conn":
                            // Each failing branch of IsNewBinaryFormat leaves the position where
                            // it was on entry, so the old binary data is read from the start of
                            // the check.
                            binaryReaderData = new BinaryReaderData(0, reader);
                            fileReader = _readerMap.GetPhysicsFileReader(PhysicsType.Connectivity);
                            break;
                        case ".col":
                            fileReader = _readerMap.GetPhysicsFileReader(PhysicsType.Collider);
                            // Text is read through a separate StreamReader, so the stream is first
                            // rewound to undo anything the binary check moved. The whole file is
                            // loaded into memory as lines.
                            stream.Position = 0;
                            using (var streamReader = new StreamReader(stream))
                            {
                                var linesList = new List<string>();
                                while (!streamReader.EndOfStream)
                                {
                                    linesList.Add(streamReader.ReadLine());
                                }

                                string[] lines = linesList.ToArray();
                                stringReaderData = new StringReaderData(0, lines, 0);
                            }
                            break;
                        // The switch compares exact strings, so an extension in another letter
                        // case, or a path without an extension, ends up here.
                        default:
                            // File is not recognized, Exit.
                            reader.Dispose();
                            return false;
                    }
                }

                // No reader is registered for the file type.
                if (fileReader == null)
                {
                    return false;
                }

                // Each branch above sets only one of binaryReaderData and stringReaderData, so at
                // most one TryReadFile call runs.
                bool readSucceeded = false;
                if (binaryReaderData != null)
                {
                    readSucceeded = fileReader.TryReadFile(binaryReaderData, out file);
                }

                if (stringReaderData != null)
                {
                    readSucceeded = fileReader.TryReadFile(stringReaderData, out file);
                }


                // Extension headers run after the path and name are set but before ReadOnly is
                // turned on, so they can still change read-only-guarded members such as
                // ColliderList.
                if (readSucceeded)
                {
                    file.FilePath = path;
                    file.FileName = Path.GetFileName(path);
                    if (extensionHeaders != null)
                    {
                        for (int i = 0; i < extensionHeaders.Count; i++)
                        {
                            extensionHeaders[i].ActOnPhysicsFile(file);
                        }
                    }

                    file.ReadOnly = true;
                }

                return readSucceeded;
            }
        }

        /// <summary>
        /// Reads in the header extensions that come after the base header
        /// </summary>
        /// <param name="readerData"></param>
        private List<IPhysicsFileExtensionHeader> ReadInExtensionHeaders(BinaryReaderData readerData)
        {
            // Each registered extension reader gets one attempt, in list order. Before each
            // attempt the end command is checked, and a match ends the loop with the stream just
            // past it. When a reader fails, the stream is rewound so the next reader sees the same
            // bytes. If every reader has been tried, the stream goes back to where the last
            // attempt began and is then scanned forward to the end command.
            List<IPhysicsFileExtensionHeader> extensionHeaderList = new List<IPhysicsFileExtensionHeader>();
            BinaryReader reader = readerData.BinaryReader;
            long lastHeaderPos = reader.BaseStream.Position;
            for (int readIndex = 0; readIndex < _extensionHeaderReaderList.Count; readIndex++)
            {
                // Check if we have hit the end of the header
                if (IsAtEndOfHeader(reader))
                {
                    // Early exit
                    return extensionHeaderList;
                }

                lastHeaderPos = reader.BaseStream.Position;

                if (_extensionHeaderReaderList[readIndex].TryReadHeader(readerData,
                    out IPhysicsFileExtensionHeader extensionHeader))
                {
                    extensionHeaderList.Add(extensionHeader);
                }
                else
                {
                    // Restore Position
                    reader.BaseStream.Position = lastHeaderPos;
                }
            }

            // Restore Position
            reader.BaseStream.Position = lastHeaderPos;
            // Skip to the end of the header
            ReadToHeaderEnd(reader);

            return extensionHeaderList;
        }

        /// <summary>
        /// Reads two little-endian int32 values, version first and then file type.
        /// </summary>
        private static PhysicsFileHeader ReadFileInfo(BinaryReader reader)
        {
            PhysicsFileHeader fileHeader = new PhysicsFileHeader
            {
                SerializationVersion = reader.ReadInt32(),
                FileType = reader.ReadInt32()
            };

            return fileHeader;
        }

        /// <summary>
        /// Consumes 4 bytes when they match the end command; otherwise it steps back 4 bytes so the
        /// caller sees the same position.
        /// </summary>
        private static bool IsAtEndOfHeader(BinaryReader reader)
        {
            bool headerEnding = IsByteArrayEqual(reader.ReadBytes(4),
                Constants.PhysicsFile.s_HeaderEndCommand);

            if (!headerEnding)
            {
                // Reset Position
                reader.BaseStream.Position -= 4;
            }

            return headerEnding;
        }

        /// <summary>
        /// Compares in 4-byte steps from the current position. The end command is found only if it
        /// lies on one of these steps; otherwise the loop stops at the end of the stream.
        /// </summary>
        private static void ReadToHeaderEnd(BinaryReader reader)
        {
            while (reader.BaseStream.Position != reader.BaseStream.Length)
            {
                if (IsByteArrayEqual(reader.ReadBytes(4),
                    Constants.PhysicsFile.s_HeaderEndCommand))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The check needs at least 8 bytes, and PeekChar tests the first character without
        /// advancing. On a match, the stream is left just past the 4-byte start command. On a
        /// mismatch it seeks back 8 / 2 = 4 bytes to where it began.
        /// </summary>
        private static bool IsNewBinaryFormat(BinaryReader reader)
        {
            const int HEADER_PREVIEW_COUNT = 8;

            // Ensure we have enough bytes for the check
            if (reader.BaseStream.Length < HEADER_PREVIEW_COUNT)
            {
                return false;
            }

            // First character must be '!'
            if (reader.PeekChar() != '!')
            {
                return false;
            }

            // If the start command matches, we are a v1 file for sure
            bool startCommandMatch = IsByteArrayEqual(reader.ReadBytes(4),
                Constants.PhysicsFile.s_HeaderStartCommand);
            if (startCommandMatch)
            {
                return true;
            }

            // Half of the peeked data to get back to the original position
            reader.BaseStream.Seek(-HEADER_PREVIEW_COUNT / 2, SeekOrigin.Current);

            return false;
        }

        /// <summary>
        /// Compares by reference, then by length, then byte by byte. For example, a 3-byte short
        /// read compared with a 4-byte command fails at the length check.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static bool IsByteArrayEqual(byte[] a, byte[] b)
        {
            // Same Object
            if (a == b)
            {
                return true;
            }

            // Check length.
            if (a.Length != b.Length)
            {
                return false;
            }

            // If any of the characters are not equal we dont have the same command
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            // All checks have passed, is equal
            return true;
        }

        /// <summary>
        /// Filled by ReadFileInfo and used only to select the version and the reader.
        /// </summary>
        private class PhysicsFileHeader
        {
            public int FileType;
            public int SerializationVersion;
        }
    }
}
