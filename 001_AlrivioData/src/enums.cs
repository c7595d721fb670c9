/*
 * Declares the aggregate, reference search and rights enumerations, plus two interfaces resolving
 * qualified names to a fishnet or data set.
 */
using Alrivio.Util;

namespace Alrivio.Data
{
    public enum AggregateKind { Sum,Average,Min,Max,Count }
    public enum AxRefSearchMode { Equals, Contains, StartsWith }


    public enum RightKind { View, Edit, Add, Delete }
    
    public interface IFishnetLocator
    {
        AxFishnet LocateFishnet(string qualifiedName);
    }

    public interface IPreloadedDataLocator
    {
        AxDataSet LocateDataSet(string qualifiedName, bool fill);
    }
}
