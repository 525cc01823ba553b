/*
 * Error kinds for signal command handling, with explicit values 0 to 2.
 */
namespace LansaLix {
    public enum SignalExceptionType
    {
        COMMAND_VALUE_CONFLICT  = 0,
        COMMAND_VALUE_NOT_FOUND = 1,
        COMMAND_NULL_INJECTION  = 2
    }
}
