/*
 * Exposes a product's version, name and platform as read-only strings.
 */
namespace Common.NetStandard {
  public interface IProductInfo {
    public string Version { get; }
    public string Name { get; }
    public string Platform { get; }
  }
}
