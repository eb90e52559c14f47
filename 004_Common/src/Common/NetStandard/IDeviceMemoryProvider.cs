/*
 * Reports total physical memory and available memory as long megabyte counts.
 */
namespace Common.NetStandard {
  public interface IDeviceMemoryProvider {
    long TotalPhysicalMemoryMb { get; }
    long AvailableMemoryMb { get; }
  }
}
