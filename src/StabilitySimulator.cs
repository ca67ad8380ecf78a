/*
 * Runs stability checks over the visible parts of the current world and shows the results by
 * recoloring their drawable elements and setting issue counters. SimulateStability is the entry
 * point: index 0 first builds one plane per connected island, tinted by how far the island's
 * weighted center of mass lies from the footprint of its bottom layer, and then grades
 * clutch-power connections into color buckets; any other index marks detached islands instead. The
 * lazily created singleton shares its part-to-element map, plane list, cancellation source and
 * IsSimulationOn flag across runs. TerminateSimulation, or a file loading signal, tears that state
 * down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Studio.Presentation.World;
using Zenject;
using Studio.Application;
using Studio.Application.Services;
using Studio.Application.Signals.FileState;
using Studio.Application.Services.Backend;
using Studio.Common;
using Studio.Connectivity;
using UnityEngine;

public class StabilitySimulator
{
    public delegate void VoidDelegate();

    /// <summary>
    /// A set of parts with a lazily cached mass. When built as a neighbor of a chunk, it also holds
    /// the stud/hole pairs that touch that chunk, and GetConnectionStrength writes its strength
    /// results into it. IsDirty starts true, so the first Mass read computes the value. No shown
    /// code sets it back to true, so parts added after that read are not counted.
    /// </summary>
    private class Group
    {
        public HashSet<LDrawPart> PartsSet;
        public List<Group> connectingGroupList;
        public List<KeyValuePair<IConnectivity, IConnectivity>> connectingPointsList;
        public bool IsDirty = true;
        /// <summary>
        /// Written only by GetConnectionStrength on the neighbor group: the first value is scaled
        /// by the rest of the island's mass, the opposite value by the neighbor's own mass.
        /// </summary>
        public float ConnectiongStrength;
        public float ConnectiongStrengthOpposite;
        /// <summary>
        /// Set on chunk groups in SimulateClutchPowers to the mass of the whole island that holds
        /// the chunk, ignoring clutch power. On neighbor groups it keeps its default of 0.
        /// </summary>
        public float MassOfAllConnectingParts;
        private Vector3 m_CenterOfMass = new Vector3() { };
        private float m_Mass = 0;

        public Group()
        {
            this.PartsSet = new HashSet<LDrawPart>();
            this.connectingGroupList = new List<Group>();
            this.connectingPointsList = new List<KeyValuePair<IConnectivity, IConnectivity>>();
        }

        public Vector3 CenterOfMass
        {
            get
            {
                if (this.IsDirty)
                {
                    this.UpdateMass();
                }
                return this.m_CenterOfMass;
            }
        }
        public float Mass
        {
            get
            {
                if (this.IsDirty)
                {
                    this.UpdateMass();
                }
                return this.m_Mass;
            }
        }

        /// <summary>
        /// IsDirty is cleared before the loop, and both totals restart from zero, so an empty set
        /// yields a mass of 0. m_Mass sums GetWeight over every part. m_CenterOfMass only adds up
        /// the raw part centers, with no weighting.
        /// </summary>
        private void UpdateMass()
        {
            this.IsDirty = false;
            this.m_Mass = 0;
            this.m_CenterOfMass = new Vector3() { };

            foreach (LDrawPart item in this.PartsSet)
            {
                this.m_Mass += StabilitySimulator.GetWeight(item);
                this.m_CenterOfMass += item.getCenter();
            }
        }

        // Calculate the connecting point Strength from this group to another group
        public float GetConnectionStrength(Group connectingGroup)
        {
            // Sums a score for each contact pair that the neighbor group recorded toward this
            // chunk, subtracts a fixed offset, and scales the result by mass. With no recorded
            // pairs it returns 0 before any field is written, so the neighbor's
            // ConnectiongStrengthOpposite stays at 0.
            if (connectingGroup.connectingPointsList.Count == 0)
            {
                return 0;
            }

            float totalConnectionStrength = 0;

            foreach (KeyValuePair<IConnectivity, IConnectivity> connectingPointPair in connectingGroup.connectingPointsList)
            {

                // The score is chosen by the type of the pair's Key side. Example: four plain
                // studs score 1 + 1 + 1 + 1 = 4, and an axle in an axle hole adds 3.
                switch (connectingPointPair.Key.ConnectivityType)
                {
                    case ConnectivityType.STUD:
                    case ConnectivityType.TUBE:
                        float connectingPointStrength = 1;
                        MatrixItem connectingPart;
                        //In tube, the connectingPointPair.Value is always the stud
                        if (connectingPointPair.Key.ConnectivityType == ConnectivityType.TUBE)
                        {
                            connectingPart = connectingPointPair.Value as MatrixItem;
                        }
                        else
                        {
                            connectingPart = connectingPointPair.Key as MatrixItem;
                        }
                        //For Hole with size 2x2, a single hole point has 3 strength
                        Hole parentHole = connectingPart.ParentConnectivity as Hole;
                        if (parentHole.Height == 2 && parentHole.Width == 2)
                        {
                            connectingPointStrength = 3;
                        }
                        else if (connectingPart.Altitude == 30)
                        {
                            connectingPointStrength = 0.5f;
                        }

                        // Studs or Tubes locking technic pins like the wedge belts, nubs etc.
                        if (connectingPart.SubType == 1)
                        {
                            connectingPointStrength *= 1.2f;
                        }
                        // Studs or Tubes used as the sub locations for angle connector, which is one of Matrixitem types to connect different axels.
                        else if (connectingPart.SubType == 2)
                        {
                            connectingPointStrength = 3;
                        }

                        totalConnectionStrength += connectingPointStrength;
                        break;
                    //Pin is strength 1
                    case ConnectivityType.PIN_HOLE:
                        totalConnectionStrength += 1;
                        break;

                    case ConnectivityType.AXLE_HOLE:
                        switch ((connectingPointPair.Key as Axle).AxleType)
                        {
                            case AxleType.AXLE:
                            case AxleType.AXLE_END:
                            case AxleType.PIN_AXLE:
                                totalConnectionStrength += 3;
                                break;

                            case AxleType.BALL:
                            case AxleType.BALL_NAKED:
                            case AxleType.BALL_SMALL:
                                // The score depends on how far the ball's direction leans from
                                // vertical. Pointing straight up gives 1 − 1 = 0, so the floor of
                                // 0.1 applies. A horizontal direction gives 400 × 1⁴ = 400. At 60°
                                // from up, the dot product is 0.5, so 400 × 0.5⁴ = 25.
                                totalConnectionStrength += Mathf.Max(0.1f, 400f * (Mathf.Pow(1f - Mathf.Abs(Vector3.Dot(connectingPointPair.Key.DirectionVector, Vector3.up)), 4)));
                                break;

                            case AxleType.BUSH:
                            case AxleType.BUSH_WHITE:
                                totalConnectionStrength += 1.5f;
                                break;

                            default:
                                totalConnectionStrength += 0.5f;
                                break;
                        }
                        break;

                    case ConnectivityType.FRICTION:
                        totalConnectionStrength += 1.5f;
                        break;

                    default:
                        totalConnectionStrength += 0.5f;
                        break;
                }
            }
            // The offset is removed and the total is clamped at zero. A single plain stud: 1 −
            // 0.38 = 0.62. Four studs: 4 − 0.38 = 3.62.
            totalConnectionStrength = Mathf.Max(0, totalConnectionStrength - 0.38f);

            // Example: a total of 3.62, a chunk island mass of 10 and a neighbor mass of 2 give
            // 3.62 / 8 × 12 ≈ 5.43 here and 3.62 / 2 × 12 = 21.72 for the opposite value. A zero
            // denominator gives infinity or NaN, following float division.
            connectingGroup.ConnectiongStrength = totalConnectionStrength / (this.MassOfAllConnectingParts - connectingGroup.Mass) * 12;
            connectingGroup.ConnectiongStrengthOpposite = totalConnectionStrength / connectingGroup.Mass * 12;
            // The neighbor's Mass was already computed by the reads above, so clearing the flag
            // keeps later reads on the cached value.
            connectingGroup.IsDirty = false;
            return connectingGroup.ConnectiongStrength;
        }
    }


    /// <summary>
    /// Holds the planes created by SimulateCenterOfMass. They are destroyed by TerminateSimulation
    /// and by both file signal handlers.
    /// </summary>
    private List<GameObject> gameObjectListForCenterOfMassTest = new List<GameObject>();
    /// <summary>
    /// Holds the index of the last started test; −1 means none has started. SimulateStability uses
    /// it to ignore a repeated request while results are still shown.
    /// </summary>
    public int LastTestIndex = -1;

    /// <summary>
    /// These are the Total values reported through progress. Index 0 reports one step after the
    /// center of mass run, then SimulateClutchPowers adds two steps for each of its four altitude
    /// passes.
    /// </summary>
    private const int k_progressTotalOfStabilityTest = 10;
    private const int k_progressTotalOfDetachedSectionCheck = 1;

    /// <summary>
    /// Exists only while a run is active. SimulateClutchPowers polls it; TerminateSimulation
    /// cancels and disposes it.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;

    public static VoidDelegate onChanged;
    public static VoidDelegate onStarted;

    private static StabilitySimulator _instance;
    /// <summary>
    /// Created on first access. The constructor resolves SignalBus from the project container, so
    /// it must not run before that container exists.
    /// </summary>
    public static StabilitySimulator Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new StabilitySimulator(new Services.LDraw.LDrawCopier());
            }
            return _instance;
        }
    }

    /// <summary>
    /// Maps each part under test to the element that gets recolored. Keys can be copies made by
    /// extractSubPartsList and mapped to sub-elements. The map is rebuilt by the clutch-power and
    /// detached-section runs and read by TerminateSimulation to restore the elements.
    /// </summary>
    private Dictionary<LDrawPart, DrawableElement> partToDEDic = new Dictionary<LDrawPart, DrawableElement>();
    private readonly SignalBus _signalBus;

    private StabilitySimulator(Services.LDraw.ILDrawCopier ldrawCopier)
    {
        _ldrawCopier = ldrawCopier;
        _signalBus = ProjectContext.Instance.Container.Resolve<SignalBus>();
        _signalBus.Subscribe<FileLoadingSignal>(OnFileLoading);
        _signalBus.Subscribe<FileFullyLoadedSignal>(OnFileLoaded);
    }

    public int NumOfClutchPowerIssues { get; set; }
    public int NumOfClutchPowerWarnings { get; set; }
    public int NumOfClutchPowerCautions { get; set; }
    public int NumOfStablityIssues { get; set; }
    public int NumOfDetachedSections { get; set; }

    private bool m_IsSimulationOn;
    /// <summary>
    /// The setter calls onChanged on every assignment, even when the value is unchanged.
    /// </summary>
    public bool IsSimulationOn
    {
        get
        {
            return m_IsSimulationOn;
        }
        set
        {
            m_IsSimulationOn = value;
            // -Call back to instpector window
            if (onChanged != null)
            {
                onChanged();
            };
        }
    }

    /// <summary>
    /// Drops the planes and clears the flag before a new file replaces the world. Element colors
    /// are not reset here, unlike in TerminateSimulation.
    /// </summary>
    void OnFileLoading()
    {
        IsSimulationOn = false;

        foreach (var centerOfMassObject in gameObjectListForCenterOfMassTest)
        {
            GameObject.Destroy(centerOfMassObject);
        }
        gameObjectListForCenterOfMassTest.Clear();
    }


    void OnFileLoaded()
    {
        IsSimulationOn = false;

        foreach (var centerOfMassObject in gameObjectListForCenterOfMassTest)
        {
            GameObject.Destroy(centerOfMassObject);
        }
        gameObjectListForCenterOfMassTest.Clear();

    }


    /// <summary>
    /// Cancellation happens before the early return, so a pending clutch-power run stops even when
    /// no results are shown yet.
    /// </summary>
    public void TerminateSimulation()
    {
        this._cancellationTokenSource?.Cancel();
        this._cancellationTokenSource?.Dispose();
        this._cancellationTokenSource = null;

        if (!IsSimulationOn)
        {
            return;
        }

        //Reset color for displsted parts
        foreach (var entries in partToDEDic)
        {
            entries.Value.State = DrawableElementState.hidden;
            entries.Value.UpdateEnableState(DrawableElementState.Normal);
        }

        foreach (var centerOfMassObject in gameObjectListForCenterOfMassTest)
        {
            GameObject.DestroyImmediate(centerOfMassObject);
        }
        gameObjectListForCenterOfMassTest.Clear();

        IsSimulationOn = false;
        DrawableElement.UpdateCollisionStateGlobal();
    }


    /// <summary>
    /// The next frame is awaited first, so that onChanged and onStarted have listeners during scene
    /// load. A request for the test already on screen returns at once. Otherwise the previous run
    /// is terminated and a fresh cancellation source is created before the flag goes up.
    /// </summary>
    public async UniTask SimulateStability(int index = 0, IProgress<BasicProgressData> progress = null)
    {
        await UniTask.NextFrame(); // onChange event does not get fired when scene is loading. No audience yet to receive the onChange event.

        if (IsSimulationOn && LastTestIndex == index)
        {
            return;
        }

        // This cancels any clutch-power run still awaiting frames, so two runs never write to
        // partToDEDic at the same time.
        TerminateSimulation();
        _cancellationTokenSource = new CancellationTokenSource();

        LastTestIndex = index;
        IsSimulationOn = true;

        // -Call back to instpector window
        if (onStarted != null)
        {
            onStarted();
        };

        var progressData = new BasicProgressData(0, 0, "");

        // index 0 : cg + clutchpower
        if (index == 0)
        {
            // The center of mass pass runs to completion before the clutch-power pass starts. Only
            // the clutch-power pass polls for cancellation.
            progressData.Total = k_progressTotalOfStabilityTest;
            progressData.ProgressValue = 0;
            progressData.Text = "Calculating center of mass...";
            progress?.Report(progressData);

            // Use two step to simulate
            // First one is center of mass
            await SimulateCenterOfMass();
            progressData.ProgressValue++;
            progressData.Text = "Calculating clutch powers...";
            progress?.Report(progressData);

            // Second one is Clucth power
            await SimulateClutchPowers(progress, progressData);
        }
        else
        {
            progressData.Total = k_progressTotalOfDetachedSectionCheck;
            progressData.ProgressValue = 0;
            progressData.Text = "Calculating detached sections...";
            progress?.Report(progressData);

            // This runs synchronously, so no progress is reported after the first report.
            SimulateDetachedSections();
        }


    }

    /// <summary>
    /// Splits the visible parts into islands of any kind of connection, colors every island 5 and
    /// the largest one 47, and counts the other islands as detached sections.
    /// </summary>
    private void SimulateDetachedSections()
    {
        partToDEDic.Clear();

        // Hidden parts are skipped. User-level submodels are flattened into their leaf parts, so
        // that connectivity is computed between real pieces.
        foreach (var entries in GameWorld.Current.LDrawPartToDrawableElementDic)
        {
            if (!entries.Key.IsHided)
            {
                if (!entries.Key.Model.IsUserLevelSubModel)
                {
                    partToDEDic.Add(entries.Key, entries.Value);
                }
                else
                {
                    extractSubPartsList(entries.Key.TransformMatrix, entries.Key, entries.Value, partToDEDic);
                }
            }
        }

        var targetPartsList = new List<LDrawPart>(partToDEDic.Keys);
        targetPartsList.RemoveAll(obj => obj.IsHided);

        var connectivityTool = ConnectivityTool.Instance;
        connectivityTool.RebuildAll(targetPartsList);

        var gItemList = new List<ICollection<LDrawPart>>();
        var gTempItemList = new List<LDrawPart>(targetPartsList);

        // Each pass takes the first remaining part, stores everything connected to it as one
        // island, and removes that island from the pool. The number of passes therefore equals the
        // number of islands.
        while (gTempItemList.Count != 0)
        {
            var curPart = gTempItemList[0];
            gTempItemList.RemoveAt(0);

            var connectedParts = connectivityTool.getConnectedParts(curPart);
            gItemList.Add(connectedParts);
            gTempItemList.RemoveAll(obj => connectedParts.Contains(obj));

        }

        // Set color here for different islands  
        ICollection<LDrawPart> maxIsland = null;
        foreach (var gItems in gItemList)
        {
            foreach (var part in gItems)
            {
                partToDEDic[part].ColorCodeForStabilityTest = 5;
            }

            // The comparison is strictly greater than, so among islands of equal size the first
            // one found stays the main island.
            if (maxIsland == null || gItems.Count > maxIsland.Count)
            {
                maxIsland = gItems;
            }
        }

        foreach (var part in maxIsland)
        {
            partToDEDic[part].ColorCodeForStabilityTest = 47;
        }

        foreach (var entries in partToDEDic)
        {
            entries.Value.State = DrawableElementState.transparent;
            entries.Value.UpdatePartColorRecursively(entries.Value.State, entries.Key.ColorCode);
        }

        // Counts the islands other than the largest. A model that is fully connected gives 0.
        NumOfDetachedSections = gItemList.Count - 1;
        IsSimulationOn = true;
    }


    /// <summary>
    /// Walks every step of a submodel depth-first and composes transforms on the way down, rounded
    /// to 6 places. Each leaf part is added as a new copy carrying the combined world matrix,
    /// mapped to the sub-element that SubPartToDeMap gives for the original part. Nested user-level
    /// submodels recurse with their own element.
    /// </summary>
    public void extractSubPartsList(Matrix4x4 combinedTransform, LDrawPart parentPart, DrawableElement parentDE, Dictionary<LDrawPart, DrawableElement> resultList)
    {
        var subPartsToParentDEMap = parentDE.SubPartToDeMap;

        for (int j = 0; j < parentPart.Model.Steps.Count; j++)
        {
            LDrawStep step = parentPart.Model.Steps[j];
            for (var k = 0; k < step.SubPrimitives.Count; k++)
            {
                var part = step.SubPrimitives[k] as LDrawPart;
                if (part != null)
                {

                    if (!part.Model.IsUserLevelSubModel)
                    {
                        // A copy is used, so the world-space matrix can be set without changing
                        // the part that the submodel itself holds.
                        LDrawPart ldrawUserLevelPart = _ldrawCopier.CopyLDrawPart(part, null, false);
                        ldrawUserLevelPart.TransformMatrix = Matrix4x4Utility.MultiplyMatrixWithRound(combinedTransform, part.TransformMatrix, 6);
                        resultList.Add(ldrawUserLevelPart, subPartsToParentDEMap[part]);
                    }
                    else
                    {
                        extractSubPartsList(Matrix4x4Utility.MultiplyMatrixWithRound(combinedTransform, part.TransformMatrix, 6), part, subPartsToParentDEMap[part], resultList);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Grades how well clutch-powered chunks hold their neighbors, at connection altitudes from 4
    /// down to 1. Each grade lands in a bucket keyed by the floored strength, and buckets 0 to 3
    /// become colors. A cancellation returns early, with no colors or counters written.
    /// </summary>
    private async UniTask SimulateClutchPowers(IProgress<BasicProgressData> progress = null, BasicProgressData progressData = null)
    {
        if (progressData == null)
        {
            progressData = new BasicProgressData(0, 0, "");
        }

        var sw = Stopwatch.StartNew();
        var st = sw.ElapsedMilliseconds;
        var cancellationToken = this._cancellationTokenSource?.Token ?? CancellationToken.None;

        partToDEDic.Clear();

        foreach (var entries in GameWorld.Current.LDrawPartToDrawableElementDic)
        {
            if (!entries.Key.IsHided)
            {
                if (!entries.Key.Model.IsUserLevelSubModel)
                {
                    partToDEDic.Add(entries.Key, entries.Value);
                }
                else
                {
                    extractSubPartsList(entries.Key.TransformMatrix, entries.Key, entries.Value, partToDEDic);
                }
            }
        }

        var targetPartsList = new List<LDrawPart>(partToDEDic.Keys);
        targetPartsList.RemoveAll(obj => obj.IsHided);

        var connectivityTool = ConnectivityTool.Instance;
        connectivityTool.RebuildAll(targetPartsList);


        Dictionary<int, List<LDrawPart>> weakConnectingPointListDic = new Dictionary<int, List<LDrawPart>>();

        Dictionary<LDrawPart, Group> partToConnectingPartsGroupDic = new Dictionary<LDrawPart, Group>();

        List<Group> alreadyTestedGroup = new List<Group>();

        // At each altitude the parts are regrouped into chunks joined only by clutch power at that
        // altitude. Chunks identical to one from an earlier altitude are skipped later.
        for (int testingMatrixAltitude = 4; testingMatrixAltitude > 0; testingMatrixAltitude--)
        {
            progressData.ProgressValue++;

            // Setup test Chunks
            List<Group> testChunkList = new List<Group>();
            var tempPartList = new List<LDrawPart>(targetPartsList);
            while (tempPartList.Count != 0)
            {
                var curPart = tempPartList[0];
                tempPartList.RemoveAt(0);
                var connectedParts = connectivityTool.getConnectedPartsWithClutchPower(curPart, testingMatrixAltitude);


                var newGroup = new Group();
                foreach (var part in connectedParts)
                {
                    newGroup.PartsSet.Add(part);
                }
                tempPartList.RemoveAll(obj => connectedParts.Contains(obj));
                testChunkList.Add(newGroup);

                //Group connectedParts but not connected with matrix (including opposite sides)
                if (!partToConnectingPartsGroupDic.TryGetValue(curPart, out var selectedGroup))
                {
                    // The wider island, built from any kind of connection, is cached per part
                    // across altitudes. Its mass becomes the chunk's MassOfAllConnectingParts,
                    // which GetConnectionStrength and the weight ratio below use.
                    connectedParts = connectivityTool.getConnectedParts(curPart);
                    selectedGroup = new Group();
                    foreach (var part in connectedParts)
                    {
                        selectedGroup.PartsSet.Add(part);
                        partToConnectingPartsGroupDic.Add(part, selectedGroup);
                    }
                }
                newGroup.MassOfAllConnectingParts = selectedGroup.Mass;

                //Refresh UI and Check whether UI is cancelled after a period of given time
                if (sw.ElapsedMilliseconds - st > 50)
                {
                    progress?.Report(progressData);
                    await UniTask.NextFrame();
                    st = sw.ElapsedMilliseconds;
                    // After more than 50 ms of work, progress is reported and one frame is
                    // yielded, which is the only point where cancellation is noticed.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                }
            }

            progressData.ProgressValue++;

            // Find the valuable connecting points for every chunk
            foreach (var testGroup in testChunkList)
            {
                // SetEquals compares contents, so a chunk whose parts match one that was already
                // tested at another altitude is not graded twice.
                bool skip = false;
                foreach (var ggc in alreadyTestedGroup)
                {
                    if (ggc.PartsSet.SetEquals(testGroup.PartsSet))
                    {
                        skip = true;
                        break;
                    }
                }

                if (!skip)
                {
                    alreadyTestedGroup.Add(testGroup);

                    var gItemList = getConnectingGroupForAChunk(connectivityTool, testGroup);

                    foreach (var g in gItemList)
                    {
                        // If the neighbor holds less than 40% of the island's mass, the opposite
                        // strength is used instead. Example: with a neighbor of 2 and an island of
                        // 10, the ratio 0.2 selects 21.72 over 5.43.
                        float weightRatioBetweenGroups = g.Mass / testGroup.MassOfAllConnectingParts;
                        float totalConnectionPointStrength = testGroup.GetConnectionStrength(g);
                        if (weightRatioBetweenGroups < 0.4f)
                        {
                            totalConnectionPointStrength = g.ConnectiongStrengthOpposite;
                        }

                        // This reuses tempPartList, which is empty after the chunking loop, as the
                        // list for this bucket. A strength of 2.7 floors to bucket 2.
                        if (!weakConnectingPointListDic.TryGetValue(Mathf.FloorToInt(totalConnectionPointStrength), out tempPartList))
                        {
                            tempPartList = new List<LDrawPart>();
                            weakConnectingPointListDic[Mathf.FloorToInt(totalConnectionPointStrength)] = (tempPartList);
                        }
                        foreach (var connectingPair in g.connectingPointsList)
                        {
                            tempPartList.Add(connectingPair.Key.ParentTransformable as LDrawPart);
                        }

                        //Refresh UI and Check whether UI is cancelled after a period of given time
                        if (sw.ElapsedMilliseconds - st > 50)
                        {
                            progress?.Report(progressData);
                            await UniTask.NextFrame();
                            st = sw.ElapsedMilliseconds;
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return;
                            }
                        }
                    }
                }

            }

        }

        // Get Color code & refresh

        foreach (var entries in partToDEDic)
        {
            // Every part starts as 47. Parts that land only in bucket 4 or above keep this color.
            entries.Value.ColorCodeForStabilityTest = 47;
        }

        var clutchPowerError = 0;
        var clutchPowerCritical = 0;
        // Buckets 3, 2, 1 and 0 map to colors 351, 5, 4 and 320. A part that appears in several
        // buckets keeps whichever color is written last in dictionary enumeration.
        foreach (var entries in weakConnectingPointListDic)
        {
            if (entries.Key == 3 && entries.Value.Count != 0)
            {
                foreach (var p in entries.Value)
                {
                    partToDEDic[p].ColorCodeForStabilityTest = 351;
                }
            }
            if (entries.Key == 2 && entries.Value.Count != 0)
            {
                foreach (var p in entries.Value)
                {
                    partToDEDic[p].ColorCodeForStabilityTest = 5;
                }
            }
            if (entries.Key == 1 && entries.Value.Count != 0)
            {
                foreach (var p in entries.Value)
                {
                    partToDEDic[p].ColorCodeForStabilityTest = 4;
                }
            }
            if (entries.Key == 0 && entries.Value.Count != 0)
            {
                foreach (var p in entries.Value)
                {
                    partToDEDic[p].ColorCodeForStabilityTest = 320;
                }
            }
        }

        // Colors 4 and 320 are counted into clutchPowerError and stored as warnings. Colors 351
        // and 5 are counted into clutchPowerCritical and stored as cautions. The issue count is
        // their sum.
        foreach (var entries in partToDEDic)
        {
            entries.Value.State = DrawableElementState.transparent;
            entries.Value.UpdatePartColorRecursively(entries.Value.State, entries.Key.ColorCode);
            if (entries.Value.ColorCodeForStabilityTest == 4 || entries.Value.ColorCodeForStabilityTest == 320)
            {
                clutchPowerError++;
            }
            else if (entries.Value.ColorCodeForStabilityTest == 351 || entries.Value.ColorCodeForStabilityTest == 5)
            {
                clutchPowerCritical++;
            }
        }

        NumOfClutchPowerIssues = clutchPowerCritical + clutchPowerError;
        NumOfClutchPowerWarnings = clutchPowerError;
        NumOfClutchPowerCautions = clutchPowerCritical;

        IsSimulationOn = true;
        sw.Stop();
    }


    /// <summary>
    /// Get weight of a certain part (LDrawPart).
    /// If the part is PriviNex item, it will find the weight in the database
    /// If not, it will use bounds of the model to estimate roughly.
    /// </summary>
    public static float GetWeight(LDrawPart part)
    {
        // Uses the stored weight only when the model is flagged IsBLItem and meta info exists for
        // its name. Otherwise the weight is estimated from the squared length of the bounds size.
        var brickMetaInfo = IBrickMetaInfoService.Instance.GetMetaInfo(part.Model.ModelName);
        if (part.Model.IsBLItem && brickMetaInfo != null)
        {
            return (float)IBrickMetaInfoService.Instance.GetMetaInfo(part.Model.ModelName).Weight;
        }
        // Example: a bounds size of (20, 24, 20) gives 400 + 576 + 400 = 1376, and 1376 × 0.01186
        // ≈ 16.32.
        return part.Model.Bounds.size.sqrMagnitude * 0.01186f;
    }

    private readonly Services.LDraw.ILDrawCopier _ldrawCopier;


    private async UniTask SimulateCenterOfMass()
    {
        // This pass works on world parts directly, without flattening submodels. The sort orders
        // parts by the y of the right-bottom-far corner, largest first with tolerance 1, then by x
        // and z ascending. Because of this, each island is seeded from the part with the largest
        // corner y.
        var targetPartsList = new List<LDrawPart>(GameWorld.Current.LDrawPartToDrawableElementDic.Keys);
        targetPartsList.RemoveAll(obj => obj.IsHided);
        targetPartsList.Sort((x, y) =>
        {
            int cmp = 0;
            cmp = -Vertex.FastCompare(x.getRightBottomFarCorner().y, y.getRightBottomFarCorner().y, 1);
            if (cmp != 0)
            {
                return cmp;
            }

            cmp = Vertex.FastCompare(x.getRightBottomFarCorner().x, y.getRightBottomFarCorner().x, 1);
            if (cmp != 0)
            {
                return cmp;
            }

            cmp = Vertex.FastCompare(x.getRightBottomFarCorner().z, y.getRightBottomFarCorner().z, 1);
            if (cmp != 0)
            {
                return cmp;
            }
            return 0;
        });


        var connectivityTool = ConnectivityTool.Instance;
        connectivityTool.RebuildAll(targetPartsList);


        // Calculate center of mass for each island
        var centerOfMassGroupList = new List<KeyValuePair<ICollection<LDrawPart>, Vector3>>();

        // This splits the parts into islands, as in SimulateDetachedSections. Each island's center
        // is the average of the part centers, weighted by GetWeight. Example: a weight of 1 at x =
        // 0 and a weight of 3 at x = 4 give x = 12 / 4 = 3.
        while (targetPartsList.Count != 0)
        {
            var curPart = targetPartsList[0];
            targetPartsList.RemoveAt(0);
            var connectedParts = connectivityTool.getConnectedParts(curPart);
            targetPartsList.RemoveAll(obj => connectedParts.Contains(obj));

            float pColSum = 0;
            Vector3 workingCenterOfMass = Vector3.zero;
            float mass = 0;
            foreach (var p in connectedParts)
            {
                mass = StabilitySimulator.GetWeight(p);
                workingCenterOfMass += p.getCenter() * mass;
                pColSum += mass;
            }

            centerOfMassGroupList.Add(new KeyValuePair<ICollection<LDrawPart>, Vector3>(connectedParts, workingCenterOfMass / pColSum));
        }



        int numOfCenterOfMassError = 0;
        foreach (var centerOfMassGroup in centerOfMassGroupList)
        {
            if (centerOfMassGroup.Key.Count != 0)
            {
                // to get a list of parts in the lowest layer
                List<LDrawPart> connectedPartListCopy = new List<LDrawPart>(centerOfMassGroup.Key);
                // The island's parts are sorted by corner y, largest first. The footprint grows
                // from the first part and stops at the first part whose corner y is more than one
                // small-grid step below it, so only that layer forms the base box.
                connectedPartListCopy.Sort((x, y) =>
                {
                    return -Vertex.FastCompare(x.getRightBottomFarCorner().y, y.getRightBottomFarCorner().y, 1); ;
                });

                Bounds newBounds = new Bounds();
                var lowestLayerY = connectedPartListCopy[0].getRightBottomFarCorner().y;
                var vertexArr = connectedPartListCopy[0].GetBoundsVertices();
                // The box is centered on the first vertex before encapsulating, so the default
                // origin of the Bounds is not pulled into it.
                newBounds.center = vertexArr[0];
                for (var v = 0; v < vertexArr.Length; v++)
                {
                    newBounds.Encapsulate(vertexArr[v]);
                }

                // Filter out those not in lowest layer
                for (var l = 1; l < connectedPartListCopy.Count; l++)
                {
                    if (connectedPartListCopy[l].getRightBottomFarCorner().y < lowestLayerY - GridType.Small.UnitValueY())
                    {
                        break;
                    }

                    vertexArr = connectedPartListCopy[l].GetBoundsVertices();
                    for (var v = 0; v < vertexArr.Length; v++)
                    {
                        newBounds.Encapsulate(vertexArr[v]);
                    }
                }


                //Draw Plane
                GameObject centerOfMassPlane = GameObject.Instantiate(Resources.Load("CenterOfMassPlane") as GameObject);
                centerOfMassPlane.transform.position = new Vector3(newBounds.center.x, newBounds.max.y, newBounds.center.z);
                centerOfMassPlane.transform.localScale = new Vector3((newBounds.size / 6).x, -(newBounds.size / 6).y, (newBounds.size / 6).z);
                gameObjectListForCenterOfMassTest.Add(centerOfMassPlane);

                float difPosPercentage = 0;
                // Measures the larger of the x and z offsets of the center of mass from the base
                // center, relative to the half-width. 0 is centered and 1 is on the edge. Example:
                // a base 40 wide with the center of mass 30 to the side gives 30 × 2 / 40 = 1.5.
                difPosPercentage = Mathf.Max(Mathf.Abs(centerOfMassGroup.Value.x - newBounds.center.x) * 2 / newBounds.size.x, difPosPercentage);
                difPosPercentage = Mathf.Max(Mathf.Abs(centerOfMassGroup.Value.z - newBounds.center.z) * 2 / newBounds.size.z, difPosPercentage);

                // Instantiate Material to avoid affecting sheared material
                centerOfMassPlane.GetComponent<MeshRenderer>().material = GameObject.Instantiate(centerOfMassPlane.GetComponent<MeshRenderer>().material);
                // Above 1, the center of mass is outside the base: the plane turns red with alpha
                // max((d − 1) × 2, 0.3), so 1.5 gives 1.0, and the island counts as an issue.
                // Otherwise it turns green with alpha max(1 − d, 0.2).
                if (difPosPercentage > 1)
                {
                    centerOfMassPlane.GetComponent<MeshRenderer>().material.color = new Color(1, 0, 0, Mathf.Max((difPosPercentage - 1) * 2, 0.3f));
                    numOfCenterOfMassError++;
                }
                else
                {
                    centerOfMassPlane.GetComponent<MeshRenderer>().material.color = new Color(0, 1, 0, Mathf.Max(1 - difPosPercentage, 0.2f));
                }
            }

        }
        NumOfStablityIssues = numOfCenterOfMassError;
    }


    # region Simulation Helper functions  -----------------------------------
    /// <summary>
    /// Runs a depth-first search from every part of the chunk over the clutch-power adjacency map.
    /// Parts outside the chunk are gathered into neighbor groups, and each link from a neighbor
    /// group into the chunk appends its contact pairs to that group. The search also passes through
    /// chunk parts, but they are never grouped.
    /// </summary>
    private ICollection<Group> getConnectingGroupForAChunk(ConnectivityTool connectivityTool, Group targetGroup)
    {
        Stack<LDrawPart> candidatePartStack = new Stack<LDrawPart>();
        HashSet<LDrawPart> alreadyFoundPartSet = new HashSet<LDrawPart>();
        Dictionary<LDrawPart, Group> partToGroupMap = new Dictionary<LDrawPart, Group>();

        List<Group> groupItemList = new List<Group>();
        foreach (var testPart in targetGroup.PartsSet)
        {
            candidatePartStack.Push(testPart);
            alreadyFoundPartSet.Add(testPart);
        }


        Group selectedGroup = null;
        bool isCandidateInTargetGroup = false;
        while (candidatePartStack.Count != 0)
        {
            var curPart = candidatePartStack.Pop();
            // The assignment records whether the part belongs to the chunk. In that case,
            // short-circuiting skips the lookup and selectedGroup keeps a stale value, which the
            // branch below never reads.
            if (!(isCandidateInTargetGroup = targetGroup.PartsSet.Contains(curPart)) && !partToGroupMap.TryGetValue(curPart, out selectedGroup))
            {
                selectedGroup = new Group();
                selectedGroup.PartsSet.Add(curPart);
                partToGroupMap.Add(curPart, selectedGroup);
                groupItemList.Add(selectedGroup);
            }

            if (connectivityTool.partToDirectlyConnectingPartListWithClutchPowerMap.TryGetValue(curPart, out var connectedPartMap))
            {
                foreach (var connectedPartPair in connectedPartMap)
                {
                    // Neighbors of an outside part either register contacts with the chunk or join
                    // the same group, so outside parts joined by clutch power merge into one
                    // group.
                    if (!isCandidateInTargetGroup)
                    {
                        if (targetGroup.PartsSet.Contains(connectedPartPair.Key))
                        {
                            selectedGroup.connectingPointsList.AddRange(connectedPartPair.Value);
                        }
                        else
                        {
                            selectedGroup.PartsSet.Add(connectedPartPair.Key);
                            partToGroupMap[connectedPartPair.Key] = selectedGroup;
                        }

                    }
                    // The found set makes each part get pushed only once, even when several parts
                    // link to it.
                    if (!alreadyFoundPartSet.Contains(connectedPartPair.Key))
                    {
                        candidatePartStack.Push(connectedPartPair.Key);
                        alreadyFoundPartSet.Add(connectedPartPair.Key);
                    }
                }
            }
        }

        return groupItemList;
    }
    #endregion

}
