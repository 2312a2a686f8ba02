/*
 * Records each politics' senate support for one turn in a dictionary keyed by politics name, and
 * exposes the pairs through enumeration.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// The support each politics had in the senate at one turn.
/// </summary>
public class PoliticalSupportHistoryRecord : IEnumerable<KeyValuePair<StaticString, float>>
{
	private readonly Dictionary<StaticString, float> supportByPolitics = new Dictionary<StaticString, float>();

	public PoliticalSupportHistoryRecord(int turn)
	{
		this.Turn = turn;
	}

	public int Turn { get; private set; }

	public void SetSupport(StaticString politicsName, float support)
	{
		// Setting a politics again replaces its earlier value, and the Dictionary enumerator gives
		// no guaranteed order.
		this.supportByPolitics[politicsName] = support;
	}

	public IEnumerator<KeyValuePair<StaticString, float>> GetEnumerator()
	{
		return this.supportByPolitics.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}
}
