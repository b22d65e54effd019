using ObneFen.Common.Abstract;
using ObneFen.Common.Collections;
using ObneFen.Engine.Data.Utils;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Activities;

/// <summary>
/// An ordered list of activities; its stages are those of all its activities.
/// </summary>
public class WitActivityCollection : ModelBase, IWitActivitiesCollection
{
    private readonly List<IWitActivity> m_items;

    public WitActivityCollection() : this([])
    {
    }

    public WitActivityCollection(IEnumerable<IWitActivity> activities)
    {
        m_items = activities.ToList();
    }

    public void Add(IWitActivity activity) => m_items.Add(activity);

    public int StagesCount => m_items.Sum(activity => activity.StagesCount);

    public int Count => m_items.Count;

    public IWitActivity this[int index] => m_items[index];

    public IEnumerator<IWitActivity> GetEnumerator() => m_items.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        return modelBase is WitActivityCollection other && m_items.Is(other.m_items);
    }

    /// <summary>
    /// The activities are cloned too.
    /// </summary>
    public override WitActivityCollection Clone()
    {
        return new WitActivityCollection(m_items.Clone());
    }
}
