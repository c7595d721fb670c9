/*
 * Answers whether a named parameter is referenced; every data manager implements it.
 */
namespace Alrivio.Forms
{
	public interface IParamReferenceFinder
	{
		bool ParamReference_IsReferenced(string name);
	}
}
