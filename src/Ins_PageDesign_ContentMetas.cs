/*
 * Keeps the content metas placed in one slot. It turns each kind of content data into its matching
 * meta and gives each added meta the slot's ParentSlotMeta. Adding a step meta marks the set as
 * step content and records that meta in StepMeta.
 */
using System.Collections.Generic;
using UnityEngine;

public class Ins_PageDesign_ContentMetas
{
	public Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; }

	public List<Ins_IPageDesign_ContentItemMeta> ContentsList { get; set; }
	public bool IsForStep {get;set;}
	public Ins_PageDesign_StepItemMeta StepMeta {get;set;}

	public Ins_PageDesign_ContentMetas()
	{
		ContentsList = new List<Ins_IPageDesign_ContentItemMeta>();
	}

	public Ins_IPageDesign_ContentItemMeta AddContent(Ins_IContentItemData contentData)
	{
		Ins_IPageDesign_ContentItemMeta created = null;

		// Types are tested in this order, and the first match decides which meta is built.
		if (contentData is Ins_StepItemData)
		{
			created = new Ins_PageDesign_StepItemMeta(contentData as Ins_StepItemData);
		}
		else if (contentData is Ins_ImageItemData)
		{
			created = new Ins_PageDesign_ImageItemMeta(contentData as Ins_ImageItemData);
		}
		else if (contentData is Ins_TextItemData)
		{
			created = new Ins_PageDesign_TextItemMeta(contentData as Ins_TextItemData);
		}
		else if (contentData is InstructionMaker.DataV2.SizeGuideItemData)
		{
			created = new InstructionMaker.PageDesign.SizeGuideItemMeta(contentData as InstructionMaker.DataV2.SizeGuideItemData);
		}
		else if (contentData is Ins_ColorGuideItemData)
		{
			created = new Ins_PageDesign_ColorGuideItemMeta(contentData as Ins_ColorGuideItemData);
		}
		else if (contentData is Ins_BOMItemData)
		{
			created = new Ins_PageDesign_BOMItemMeta(contentData as Ins_BOMItemData);
		}

		AddContent(created);

		return created;
	}

	public void RemoveContent(Ins_IPageDesign_ContentItemMeta contentMeta)
	{
		ContentsList.Remove(contentMeta);
	}

	/// <summary>
	/// ParentSlotMeta is copied when a meta is added, so it must be set before contents are added
	/// for metas to receive it.
	/// </summary>
	public void AddContent(Ins_IPageDesign_ContentItemMeta meta)
	{
		ContentsList.Add(meta);
		meta.ParentSlotMeta = ParentSlotMeta;

		// A later step meta replaces an earlier one in StepMeta.
		if ((meta as Ins_PageDesign_StepItemMeta) != null)
		{
			IsForStep = true;
			StepMeta = meta as Ins_PageDesign_StepItemMeta;
		}
	}

}
