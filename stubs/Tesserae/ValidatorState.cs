// Stand-in for the Tesserae UI library: what a Validator reports (Ok, Valid, Success and EveryValidationHasPassed are the same state).
namespace Tesserae
{
    public enum ValidationState
    {
        Invalid,
        Valid,
        Ok = Valid,
        Success = Valid,
        EveryValidationHasPassed = Valid,
        ShouldRevalidate,
    }
}
