/*
 * Defines an aggregate that is fed one Variant at a time and then read through GetValue.
 */
using GrapeCity.Enterprise.Data.Expressions.Evaluation;

namespace GrapeCity.Enterprise.Data.DataEngine.Aggregates
{
    public interface ISingleArgumentAggregate
    {
        Variant GetValue();
        void Accumulate(Variant value);
    }
}
