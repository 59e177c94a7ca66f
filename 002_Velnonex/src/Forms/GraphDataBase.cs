/*
 * Abstract base with empty virtual hooks for the start and end of data updates.
 */
using Velnonex.Chart;
using Velnonex.Data;
using Cyritia.Hermes;
using Velnonex.Script;
using Velnonex.Values;

namespace Velnonex.Forms
{
	public abstract class GraphDataBase 
	{
		public virtual void BeginDataUpdate(){}
		public virtual void EndDataUpdate(){}
	}
}
