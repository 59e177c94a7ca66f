/*
 * Blends the previous and current LinearTranslator while the scale is moving, weighted by the
 * graph's data animation timer.
 */
using Velnonex.Chart;
using Velnonex.Drawing;
using Velnonex.GraphModel;

namespace Velnonex.Forms
{
	public class LinearTranslatorAnimation 
	{
		LinearTranslator _translator;
		LinearTranslator _prev;
		GraphScaleInfoBase _scale;
		public LinearTranslatorAnimation(GraphScaleInfoBase s){
			_scale=s;
		}
		public void Update(LinearTranslator t){
			// The first translator also seeds the previous one, so the blend has a starting point.
			if(_prev==null){
				_prev=t;
			}
			_translator=t;
		}
		public void BeginDataUpdate(){
			_prev=_translator;
		}
		public LinearTranslator CurrentTranslator{
			get{
				if(_scale.IsScaleMoving){
					// t=0 gives the old translator and t=1 the new one; with old A=2 and new A=6,
					// t=0.25 gives A=3.
					double t=GetDataTimer();
					return new LinearTranslator(
						_translator.A*t+_prev.A*(1.0-t),
						_translator.B*t+_prev.B*(1.0-t)
					);
				}else{
					return _translator;
				}
			}
		}
		double GetDataTimer(){
			return _scale.Graph.DataAnimationTimer.value();
		}
	}
}
