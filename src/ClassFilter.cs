/*
 * Filters cards by the class they are linked to, offering a "no class" entry followed by one entry
 * per usable class. Classes whose required DLC is not installed are dropped when the list is
 * stored. As a result, the option list, the option index and the selected class all shift by one
 * place relative to the stored list.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix;

public sealed class ClassFilter : OptionsFilter
{
	/// <summary>
	/// Option 0 is the initial "no class" entry, so class N of the list sits at option N + 1.
	/// </summary>
	private static int INITIAL_OFFSET = 1;

	private List<ClassData> classes;

	private OptionDisplay initialOption;

	public override bool appliesToUndiscoveredCards => true;

	public ClassFilter(AllGameData allGameData)
	{
		SetClasses(allGameData.GetBalanceData().GetClassDatas());
		initialOption = new OptionDisplay
		{
			tooltipContent = "NonClass".Localize()
		};
	}

	public ClassFilter(List<ClassData> classes, OptionDisplay initialOption)
	{
		SetClasses(classes);
		this.initialOption = initialOption;
	}

	/// <summary>
	/// Both constructors route through here, so the option list and index lookups always see the
	/// same DLC-filtered class list.
	/// </summary>
	private void SetClasses(List<ClassData> classes)
	{
		this.classes = classes.Where((ClassData cd) => cd.GetRequiredDlc() == DLC.None || AppManager.PlatformServices.IsDlcInstalled(cd.GetRequiredDlc())).ToList();
	}

	public void SetClass(ClassData classData)
	{
		// A class that is absent from the filtered list gives IndexOf -1, which maps to option 0,
		// the "no class" entry.
		optionIndex = classes.IndexOf(classData) + INITIAL_OFFSET;
	}

	public ClassData GetSelectedClass()
	{
		return GetCurrentValue(classes, INITIAL_OFFSET);
	}

	public override bool FilterCard(CardState card, SaveManager saveManager)
	{
		// With option 0 selected, GetCurrentValue returns null and the right side is null, so only
		// cards whose linked class ID equals null pass.
		return card.GetLinkedClassID() == GetCurrentValue(classes, INITIAL_OFFSET)?.GetID();
	}

	public override List<OptionDisplay> GetOptions()
	{
		List<OptionDisplay> list = new List<OptionDisplay>();
		// The initial option goes first so that list positions match optionIndex under the offset
		// of 1.
		list.Add(initialOption);
		foreach (ClassData @class in classes)
		{
			list.Add(new OptionDisplay(@class.GetIconSilhouette(), @class.GetTitle()));
		}
		return list;
	}

	public override string ToString()
	{
		return "Class:" + (GetCurrentValue(classes, INITIAL_OFFSET)?.GetTitle() ?? "clanless");
	}
}
