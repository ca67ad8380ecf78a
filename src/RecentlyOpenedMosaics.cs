/*
 * Keeps a bounded list of recently opened mosaic images, pairing each file path with its
 * MosaicConfig in two parallel lists that share one index. The text constructor rebuilds the pairs
 * from the "path::config" form that ToString writes, and loads six bundled samples when that text
 * is empty. addMosaic, RemoveModel, Refresh and Clear all edit both lists at the same positions
 * and then raise onChanged, though RemoveModel and Refresh skip it when nothing changed. New
 * entries go to the end, and index 0 is dropped once more than ten are held.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Studio.Application.Configuration.Path;
using UnityEngine;


public class RecentlyOpenedMosaics
{
        public delegate void VoidDelegate();
        /// <summary>
        /// Raised after changes by addMosaic, RemoveModel, Refresh and Clear; a null value is
        /// skipped, and listeners are not told what changed.
        /// </summary>
        public VoidDelegate onChanged;

        /// <summary>
        /// Entry i here is the config for entry i of the path list, so every edit must add or
        /// remove at the same index in both lists or paths get paired with the wrong config.
        /// </summary>
        private List<MosaicConfig> recentlyOpenedMosaicConfigList;
        private List<string> recentlyOpenedMosaicPathList;


        public RecentlyOpenedMosaics()
        {
                recentlyOpenedMosaicPathList = new List<string>();
                recentlyOpenedMosaicConfigList = new List<MosaicConfig>();
        }


        /// <summary>
        /// Null or empty text loads the samples instead. If "::" appears anywhere it is the
        /// separator, otherwise single ':' is used. Each odd index i takes split[i-1] as the path
        /// and split[i] as config text, so "a::x::b::y" yields (a,x) and (b,y), and a trailing
        /// unpaired field is dropped. The loaded list is not trimmed to ten.
        /// </summary>
        public RecentlyOpenedMosaics(string contents) : this()
        {
                if (string.IsNullOrEmpty(contents))
                {
                        initSamples();
                        return;
                }

                Debug.Log(contents);

                string[] split = null;
                if (contents.Contains("::"))
                {
                        split = contents.Split("::");
                }
                else
                {
                        split = contents.Split(':');
                }

                for (var i = 1; i < split.Length; ++i)
                {
                        if (i % 2 != 1)
                                continue;
                        
                        this.recentlyOpenedMosaicPathList.Add(split[i - 1]);
                        this.recentlyOpenedMosaicConfigList.Add(new MosaicConfig(split[i]));
                }
        }

        /// <summary>
        /// Both properties return the live lists, so a caller that edits one without the other
        /// breaks the shared indexing and raises no onChanged.
        /// </summary>
        public List<string> RecentlyOpenedMosaicPathList => recentlyOpenedMosaicPathList;

        public List<MosaicConfig> RecentlyOpenedMosaicConfigList => recentlyOpenedMosaicConfigList;

        //---------------------------------------------------------------------------//

        void initSamples()
        {
                // Adds six fixed sample entries under the app directory's Sample folder, each path
                // added together with its own hand-set config so the two lists stay aligned; only
                // the text constructor calls this, on empty text.
                MosaicConfig config = null;

                recentlyOpenedMosaicPathList.Add(StudioPath.AppDirectory.Instance.Path + "/Sample/statue of liberty.jpg");
                config = new MosaicConfig();
                config.BrickType = MosaicConfig.BrickTypeT.RoundPlate;
                config.Width = 64;
                config.Height = 72;
                config.H = 1.0f;
                config.S = 0.0f;
                config.V = 1.0f;
                config.Contrast = 1.2f;
                config.ColorSmoothing_Range = 0.05f;
                config.ColorSmoothing_Threshold = 0.1f;
                recentlyOpenedMosaicConfigList.Add(config);

                recentlyOpenedMosaicPathList.Add(StudioPath.AppDirectory.Instance.Path + "/Sample/Father and son.jpeg");
                config = new MosaicConfig();
                config.BrickType = MosaicConfig.BrickTypeT.Tile;
                config.Width = 96;
                config.Height = 96;
                config.IsCrop = true;
                config.CropRect = new Vector4(-39.0f, 32.0f, 186.0f, 186.0f);
                config.H = 1.0f;
                config.S = 1.0f;
                config.V = 1.1f;
                config.Contrast = 2.0f;
                config.ColorSmoothing_Range = 0.05f;
                config.ColorSmoothing_Threshold = 0.25f;
                recentlyOpenedMosaicConfigList.Add(config);


                recentlyOpenedMosaicPathList.Add(StudioPath.AppDirectory.Instance.Path + "/Sample/Corgi puppy.jpg");
                config = new MosaicConfig();
                config.BrickType = MosaicConfig.BrickTypeT.Tile;
                config.Width = 96;
                config.Height = 96;
                config.IsCrop = true;
                config.CropRect = new Vector4(-7.0f, 26.0f, 180.0f, 180.0f);
                config.H = 1.0f;
                config.S = 0.7f;
                config.V = 1.1f;
                config.Contrast = 1.5f;
                config.ColorSmoothing_Range = 0.05f;
                config.ColorSmoothing_Threshold = 0.25f;
                recentlyOpenedMosaicConfigList.Add(config);

                recentlyOpenedMosaicPathList.Add(StudioPath.AppDirectory.Instance.Path + "/Sample/Hi Benny.jpg");
                config = new MosaicConfig();
                config.BrickType = MosaicConfig.BrickTypeT.Tile;
                config.Width = 96;
                config.Height = 96;
                config.IsCrop = true;
                config.CropRect = new Vector4(1.0f, 41.0f, 190.0f, 190.0f);
                config.H = 1.0f;
                config.S = 1.0f;
                config.V = 1.0f;
                config.Contrast = 1.0f;
                config.ColorSmoothing_Range = 0.05f;
                config.ColorSmoothing_Threshold = 0.25f;
                recentlyOpenedMosaicConfigList.Add(config);


                recentlyOpenedMosaicPathList.Add(StudioPath.AppDirectory.Instance.Path + "/Sample/minifig2.png");
                config = new MosaicConfig();
                config.BrickType = MosaicConfig.BrickTypeT.Tile;
                config.Width = 96;
                config.Height = 96;
                config.IsCrop = false;
                config.H = 1.0f;
                config.S = 1.0f;
                config.V = 1.0f;
                config.Contrast = 1.2f;
                config.ColorSmoothing_Range = 0f;
                config.ColorSmoothing_Threshold = 0f;
                recentlyOpenedMosaicConfigList.Add(config);

                recentlyOpenedMosaicPathList.Add(StudioPath.AppDirectory.Instance.Path + "/Sample/minifig1.png");
                config = new MosaicConfig();
                config.BrickType = MosaicConfig.BrickTypeT.Tile;
                config.Width = 64;
                config.Height = 64;
                config.IsCrop = false;
                config.H = 1.0f;
                config.S = 1.45f;
                config.V = 1.15f;
                config.Contrast = 1.7f;
                config.ColorSmoothing_Range = 0f;
                config.ColorSmoothing_Threshold = 0f;
                recentlyOpenedMosaicConfigList.Add(config);
        }


        /// <summary>
        /// 추가하면서 10개지나가면 앞에거 지움.
        /// </summary>
        public void addMosaic(string modelPath, MosaicConfig config = null, bool moveToFirst = false)
        {
                // Paths match by exact string equality through List.IndexOf, so the same file
                // spelled differently counts as a new entry.
                int index = this.recentlyOpenedMosaicPathList.IndexOf(modelPath);

                // For a known path the config argument is ignored, and with moveToFirst false
                // nothing is edited, yet the size check and onChanged below still run.
                if (index >= 0)
                {
                        //Model already exists.
                        if (moveToFirst == true)
                        {
                                // Must find the configs corresponding with these indices BEFORE we remove them
                                MosaicConfig tempConfig = null;
                                if (index >= 0 && recentlyOpenedMosaicConfigList.Count > index)
                                {
                                        tempConfig = recentlyOpenedMosaicConfigList[index];
                                }

                                //remove and add
                                this.recentlyOpenedMosaicPathList.Remove(modelPath);
                                this.recentlyOpenedMosaicConfigList.Remove(tempConfig);

                                // Re-adding at the end puts the entry in the newest position,
                                // furthest from index 0 where trimming happens.
                                this.recentlyOpenedMosaicPathList.Add(modelPath);
                                this.recentlyOpenedMosaicConfigList.Add(tempConfig);
                        }
                }
                else
                {
                        //Model is new
                        this.recentlyOpenedMosaicPathList.Add(modelPath);
                        // A new path with no config gets a default MosaicConfig so both lists keep
                        // equal length.
                        if (config == null)
                        {
                                config = new MosaicConfig();
                        }

                        this.recentlyOpenedMosaicConfigList.Add(config);
                }


                // Each call adds at most one entry, so one removal brings eleven back to ten; a
                // list loaded from text with more than ten shrinks by only one per call.
                if (this.recentlyOpenedMosaicPathList.Count > 10)
                {
                        //remove oldest
                        this.recentlyOpenedMosaicPathList.RemoveAt(0);
                        this.recentlyOpenedMosaicConfigList.RemoveAt(0);
                }

                if (this.onChanged != null)
                {
                        this.onChanged();
                }
        }


        public void RemoveModel(string modelPath)
        {
                // An unknown path returns early without raising onChanged; a known one is removed
                // at the same index from both lists.
                int index = this.recentlyOpenedMosaicPathList.IndexOf(modelPath);
                if (index >= 0)
                {
                        this.recentlyOpenedMosaicPathList.RemoveAt(index);
                        this.recentlyOpenedMosaicConfigList.RemoveAt(index);
                }
                else
                {
                        return;
                }

                if (this.onChanged != null)
                {
                        this.onChanged();
                }
        }


        /// <summary>
        /// 파일이 없는 것 지워주기.
        /// </summary>
        public void Refresh()
        {
                // Loops over a snapshot of the paths while deleting from the live lists; j is the
                // live position and stays put after a removal because later items shift down. For
                // [A,B,C] with B missing: A moves j to 1, B is removed at 1, C now sits at 1 and
                // moves j to 2. onChanged fires only if some file was missing.
                List<string> copy = new List<string>(recentlyOpenedMosaicPathList);
                bool isChanged = false;

                int j = 0;
                for (int i = 0; i < copy.Count; i++)
                {
                        if (!File.Exists(copy[i]))
                        {
                                isChanged = true;
                                recentlyOpenedMosaicPathList.RemoveAt(j);
                                recentlyOpenedMosaicConfigList.RemoveAt(j);
                        }
                        else
                        {
                                j++;
                        }
                }

                if (isChanged && this.onChanged != null)
                {
                        this.onChanged();
                }
        }


        public void Clear()
        {
                // onChanged fires even when both lists were already empty; an emptied list writes
                // "", which the text constructor turns back into the samples.
                recentlyOpenedMosaicPathList.Clear();
                recentlyOpenedMosaicConfigList.Clear();

                if (this.onChanged != null)
                {
                        this.onChanged();
                }
        }
        //---------------------------------------------------------------------------//

        public override string ToString()
        {
                // Appends path, "::", config text, "::" per entry and then cuts the last two
                // characters, so two entries give "p1::c1::p2::c2" and an empty list gives "".
                // Config text comes from MosaicConfig.WriteToString and is read back by new
                // MosaicConfig(string).
                var rtv = "";
                for (int i = 0; i < recentlyOpenedMosaicPathList.Count; ++i)
                {
                        var path = recentlyOpenedMosaicPathList[i];
                        rtv += path;
                        rtv += "::";

                        rtv += recentlyOpenedMosaicConfigList[i].WriteToString();
                        rtv += "::";
                }

                if (rtv.Length > 0)
                {
                        return rtv.Substring(0, rtv.Length - 2);
                }

                return rtv;
        }
}
