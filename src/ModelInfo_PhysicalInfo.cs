/*
 * Computes a model's total weight and passes it, along with the model, to two child tables found
 * by name under this object. updateContents first flattens the model into plain parts. It takes
 * the parts from each step, then expands user-level submodels in turn until only ordinary parts
 * remain. It then counts the parts by name and adds up their weights. Start looks up the child
 * tables and wires the Okay button, and updateContents also looks up the tables if it runs before
 * Start.
 */
using System.Collections.Generic;
using UnityEngine;
using Studio.Application.Services.Backend;

/// <summary>
/// Physical info tab showing total weight and dimensions of a model.
/// </summary>
public class ModelInfo_PhysicalInfo : MonoBehaviour
{
    LDrawModel currentModel;
    ModelInfo_PhysicalInfo_DimensionTable dimensionTable;
    public VoidDelegate onClickOkay;
    ModelInfo_PhysicalInfo_WeightTable weightTable;
    
    public void updateContents(LDrawModel model)
    {
        // The check is by reference, so passing the same model object again skips recomputation
        // even if its contents have changed.
        if (currentModel == model)
        {
            return;
        }
        currentModel = model;

        // updateContents can be called before Start has run, so the tables are looked up here as
        // well; otherwise the table updates at the end would have nothing to call.
        if (weightTable == null || dimensionTable == null)
        {
            getChildComponents();
        }

        // Quantities are counted by part name, so different colors of one part share a count.
        List<LDrawPart> listPart = partoutBricks(currentModel);
        Dictionary<string, int> dictForPartQty = calculateQtyOfPart(listPart);

        double weight = 0;
        foreach (LDrawPart part in listPart)
        {
            // The weight of each name is added once times its count, then the count is zeroed so
            // repeats of that name are skipped; for example three parts weighing 2.0 give 6.0
            // once.
            int qty = dictForPartQty[part.PartName];

            if (qty == 0) 
                continue;

            // The first part seen for a name supplies the weight for every part sharing that name,
            // so its model decides the weight.
            weight += getPartWeight(part) * qty;

            dictForPartQty[part.PartName] = 0;
        }

        weightTable.updateTable(currentModel, weight);
        dimensionTable.UpdateTable(currentModel);
    }

    /// <summary>
    /// Counts how often each part name occurs; for example names A, B, A give A=2 and B=1.
    /// </summary>
    Dictionary<string, int> calculateQtyOfPart(List<LDrawPart> listParts)
    {
        Dictionary<string, int> dictForPartQty = new Dictionary<string, int>();

        foreach (LDrawPart part in listParts)
        {
            if (!dictForPartQty.ContainsKey(part.PartName))
            {
                dictForPartQty.Add(part.PartName, 1);
            }
            else
            {

                int oldValue = dictForPartQty[part.PartName];
                dictForPartQty[part.PartName] = oldValue + 1;
            }
        }

        return dictForPartQty;
    }

    double getPartWeight(LDrawPart part)
    {
        double weight = 0;

        // Non-BL parts weigh 0.
        if (part.Model.IsBLItem)
        {
            weight = IBrickMetaInfoService.Instance.GetWeight(part.Model.ModelName);
        }

        return weight;
    }

    List<LDrawPart> partoutBricks(LDrawModel model)
    {
        List<LDrawPart> partList = new List<LDrawPart>();
        List<LDrawPart> firstPartList = new List<LDrawPart>();

        //Get First Part List
        foreach (LDrawStep step in model.Steps)
        {
            foreach (LDrawPrimitive primitive in step.SubPrimitives)
            {
                if (primitive is LDrawPart)
                {
                    firstPartList.Add(primitive as LDrawPart);
                }
            }
        }

        // Holds submodel parts still waiting to be expanded; only parts with a model are ever
        // added.
        List<LDrawPart> filloutParts = new List<LDrawPart>();
        foreach (LDrawPart part in firstPartList)
        {
            if (part.Model != null)
            {
                if (part.Model.IsUserLevelSubModel )
                {
                    filloutParts.Add(part);
                }
                else
                {
                    partList.Add(part);
                }
            }
        }

        // Takes the first pending submodel and expands it; any submodels found inside are
        // appended, so nesting of any depth ends up in partList.
        while (filloutParts.Count > 0)
        {
            LDrawPart part = filloutParts[0];
            filloutParts.Remove(part);

            List<LDrawPart> subParts = partout(part);

            if (subParts != null)
            {
                foreach (LDrawPart subPart in subParts)
                {
                    // Child parts without a model are skipped, as at the top level.
                    if (subPart.Model == null)
                    {
                        continue;
                    }
                    if (subPart.Model.IsUserLevelSubModel )
                    {
                        filloutParts.Add(subPart);
                    }
                    else
                    {
                        partList.Add(subPart);
                    }
                }
            }
        }
        return partList;
    }
    
    /// <summary>
    /// Collects only the direct child parts of the part's model across all its steps, without
    /// descending further; returns null when the part has no model.
    /// </summary>
    List<LDrawPart> partout(LDrawPart part)
    {
        if (part.Model == null)
        {
            return null;
        }

        List<LDrawPart> childParts = new List<LDrawPart>();

        //Get First Part List
        foreach (LDrawStep step in part.Model.Steps)
        {
            foreach (LDrawPrimitive primitive in step.SubPrimitives)
            {
                if (primitive is LDrawPart)
                {
                    childParts.Add(primitive as LDrawPart);
                }
            }
        }
        return childParts;
    }

    void OnClickOkay()
    {
        if (onClickOkay != null)
        {
            onClickOkay();
        }
    }

    void initEventHandler()
    {
        // The button is found by its child name "Okay Button", and its click is forwarded to
        // onClickOkay when that is set.
        EventDelegate.Add(transform.Find("Okay Button").GetComponent<UIButton>().onClick, OnClickOkay);
    }

    void getChildComponents()
    {
        dimensionTable = transform.Find("ModelInfo_DimensionTable").GetComponent<ModelInfo_PhysicalInfo_DimensionTable>();
        weightTable = transform.Find("ModelInfo_WeightTable").GetComponent<ModelInfo_PhysicalInfo_WeightTable>();
    }
    
    void Start()
    {
        getChildComponents();
        initEventHandler();
    }

    public delegate void VoidDelegate();
}
