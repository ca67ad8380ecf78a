/*
 * Turns an LXF or LXFML file into an LDrawFile, choosing a converter from the versionMajor
 * attribute of the root LXFML element. GetXMLDocument loads that XML either from the
 * IMAGE100.LXFML entry inside the LXF zip or from an LXFML file stream, and GetLxfmlVersion maps
 * the attribute to Version_5, Version_9 or Unsupported. Version 5 goes through the LDD-to-LDraw
 * converter, whose LDR text is parsed by the MPD reader and linked to library part models. Version
 * 9 and anything unrecognised go to the v9 converter. The file is read once to detect the version
 * and again by the chosen converter.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Ionic.Zip;
using PartnerTool.LxfmlSupport;
using Services.LDraw.Reader;
using Services.LxfmlSupport;
using Studio.Application.Services;
using Studio.Application.Signals.FileState;
using Studio.DataModel.Export;
using Studio.DataModel.Info;
using Script.Supports;
using UnityEngine;
using Zenject;

public class LxfmlConverterManagementService : ILxfmlConverterManagementService
{
    readonly ILxfmlConverter _lxfmlConverter_v9;
    readonly ILDDToLDrawConverter _lddToLDrawConverter_v5;
    readonly IFileSystemService _fileSystemService;
    readonly ILDrawMpdFileReader _mpdFileReader;
    readonly IModelLibrary _modelLibrary;
    readonly SignalBus _signalBus; 

    /// <summary>
    /// Only a zip entry with exactly this name is read from an LXF, and the comparison is
    /// case-sensitive.
    /// </summary>
    const string k_LxfmlFilenameInLxf = "IMAGE100.LXFML";
    const string k_versionNodeName = "LXFML";
    const string k_versionAttributeName = "versionMajor";
    
    public LxfmlConverterManagementService(ILxfmlConverter lxfmlConverter_v9, ILDDToLDrawConverter lddToLDrawConverter_v5,
        IFileSystemService fileSystemService, ILDrawMpdFileReader mpdFileReader, IModelLibrary modelLibrary, SignalBus signalBus)
    {
        _lxfmlConverter_v9 = lxfmlConverter_v9;
        _lddToLDrawConverter_v5 = lddToLDrawConverter_v5;
        _fileSystemService = fileSystemService;
        _mpdFileReader = mpdFileReader;
        _modelLibrary = modelLibrary;
        _signalBus = signalBus;
    }
    
    public LDrawFile Convert(string path)
    {
        var version = GetLxfmlVersion(path);
        switch (version)
        {
            case LXFMLVersion.Version_5:
                return ConvertV5(path);
            case LXFMLVersion.Version_9:
                return ConvertV9(path);
            default:
                // Unsupported also covers a missing LXFML element or versionMajor attribute, so
                // such files are still tried with the v9 converter.
                Debug.LogWarning("Unexpected LXFML version. Using version 9 converter by default.");
                return ConvertV9(path);
        }
    }

    LDrawFile ConvertV9(string path)
    {
        return _lxfmlConverter_v9.Convert(path);
    }
    
    LDrawFile ConvertV5(string path)
    {
        // Set up progress.
        var progress = new Progress<BasicProgressData>(data =>
        {
            _signalBus.TryFire(new FileLoadingProgressChangedSignal(data.Text, (long)data.ProgressValue, (long)data.Total));
        });
            
        // Convert to LDR.
        var ldrContent = _lddToLDrawConverter_v5.ConvertLxfToLdr(path, CancellationToken.None, progress);
        
        // Export LDR to LDrawFile.
        using (var streamReader = new StringReader(ldrContent))
        {
            var ldrFile = _mpdFileReader.Read(streamReader);
            // Links the parsed parts to the library's part models before the file is returned.
            _modelLibrary.AssignPartModelReferencesFromLibrary(ldrFile);
            return ldrFile;
        }
    }

    LXFMLVersion GetLxfmlVersion(string path)
    {
        var xmlDocument = GetXMLDocument(path);
        var xmlNode =  xmlDocument.SelectSingleNode(k_versionNodeName);
        return GetLxfmlVersion(xmlNode);
    }

    XmlDocument GetXMLDocument(string path)
    {
        var xmlDocument = new XmlDocument();
        // A null resolver stops XmlDocument from fetching external DTDs or entities while loading.
        xmlDocument.XmlResolver = null;
        var extension = Path.GetExtension(path).ToLower();
        switch (extension)
        {
            case LDrawConstants.kLxfExtension:
                using(var zipFile = new ZipFile(path))
                {
                    // Read LXFML from LXF.
                    var zipEntries = zipFile.Entries;
                    // If no entry matches, the document stays empty, SelectSingleNode returns null
                    // and the version reads as Unsupported.
                    foreach(var entry in zipEntries)
                    {
                        if (entry.FileName != k_LxfmlFilenameInLxf)
                            continue;
                        
                        using (var xmlMemStream = new MemoryStream())
                        {
                            entry.Extract(xmlMemStream);

                            // Load XML.
                            using (var xmlReadMemStream = new MemoryStream(xmlMemStream.ToArray()))
                            {
                                xmlDocument.Load(xmlReadMemStream);
                            }
                        }
                    }
                    zipFile.Dispose();
                }
                break;
                
            case LDrawConstants.kLxfmlExtension:
                // Legacy. Should be no need for this other than super old versions... if at all.
                using(var stream = _fileSystemService.GetFileStream(path))
                {
                    // Load XML.
                    xmlDocument.Load(stream);
                }
                break;
                
            default:
                // Any other extension ends the conversion here, before a converter runs.
                throw new IOException("Unsupported file type. Please use LXF or LXFML files.");
        }
        
        return xmlDocument;
    }

    LXFMLVersion GetLxfmlVersion(XmlNode xmlNode)
    {
        var retVal = LXFMLVersion.Unsupported;

        // Unsupported is returned when the node, its attributes or the attribute is missing, or
        // when the value matches neither known major version.
        if (xmlNode != null && xmlNode.Attributes != null)
        {
            var versionAttribute = xmlNode.Attributes[k_versionAttributeName];
            if (versionAttribute != null)
            {
                var versionString = versionAttribute.Value;
                switch (versionString)
                {
                    case LDrawConstants.V5_LXFML_versionMajor:
                        retVal = LXFMLVersion.Version_5;
                        break;
                    case LDrawConstants.V9_LXFML_versionMajor:
                        retVal =  LXFMLVersion.Version_9;
                        break;
                    default:
                        retVal = LXFMLVersion.Unsupported;
                        break;
                }
            }
        }
        
        return retVal;
    }
}
