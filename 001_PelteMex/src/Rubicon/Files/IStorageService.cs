/*
 * Stores strings by key and subkeys, optionally in secure storage; Get can return null.
 */
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Files;

public interface IStorageService
{
	Task<string?> Get(string key, string[] subKeys, bool secure = false);

	Task Set(string key, string[] subKeys, string value, bool secure = false);
}
