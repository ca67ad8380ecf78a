/*
 * Shows a progress box while the flattening service prepares the seven part files the tutorials
 * use, then removes itself and calls onComplete. Create it through Instantiate, which clones the
 * Resources prefab. Start fills the part list and opens the box, and Update polls the service
 * every frame.
 */
using Services.LDraw;
using UnityEngine;
using System.Collections.Generic;

public class Tutorial_PrepareTutorial : MonoBehaviour {

    public delegate void VoidDelegate();
    public VoidDelegate onComplete;

    private List<string> partsNameListForTutorial;

    public static Tutorial_PrepareTutorial Instantiate() {
        GameObject obj = (GameObject)GameObject.Instantiate(Resources.Load("Tutorial/PrepareTutorial"));
        return obj.GetComponent<Tutorial_PrepareTutorial>();
    }

    void Start() {
        partsNameListForTutorial = new List<string>();
        partsNameListForTutorial.Add("3021.dat");
        partsNameListForTutorial.Add("3004.dat");
        partsNameListForTutorial.Add("3660.dat");
        partsNameListForTutorial.Add("4286.dat");
        partsNameListForTutorial.Add("3298.dat");
        partsNameListForTutorial.Add("4593.dat");
        partsNameListForTutorial.Add("4592.dat");

        ProgressBox.Instance(false, true, 13, null);
        ProgressBox.current.setProgressInfo(0, partsNameListForTutorial.Count, "Preparing data for tutorial");
    }

    // Update is called once per frame
    void Update() {
        // count is the index of the first part whose request returns false. With parts 0 and 1
        // ready and part 2 not, the box shows 2 of 7; count stays 0 once all parts are ready.
        bool allPartsReady = true;
        int count = 0;
        for (int i = 0; i < partsNameListForTutorial.Count; ++i) {
            IAsyncLDrawModelFlatteningService ldrawModelFlatteningService = Services.LDraw.IAsyncLDrawModelFlatteningService.Instance;
            string partName                                               = partsNameListForTutorial[i];

            if (!ldrawModelFlatteningService.RequestAndCheckModelFlattening(partName))
            {
                allPartsReady = false;
                count = i;
                break;
            }
        }

        ProgressBox.current.setProgressInfo(count, partsNameListForTutorial.Count);

        if (allPartsReady) {
            ProgressBox.current.Complete();
            // The object is destroyed before onComplete runs, so polling stops even if the
            // callback starts another step.
            DestroyImmediate(gameObject);
            if (onComplete != null) {
                onComplete();
            }
        }
    }
}
