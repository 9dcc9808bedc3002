/*
 * Error codes, of which Ok, with value 0, is the only member.
 */
namespace Heroes.Common.Operations
{
    public enum ErrorCode
    {
        Ok = 0
    }
}
