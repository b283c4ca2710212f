/*
 * Whether a reported machine can take runs; NotReady is the default value.
 */
namespace Telerik.TestStudio.Shared.Communication.Transports
{
	public enum MachineState
	{
		NotReady,
		ReadyToExecute
	}
}
