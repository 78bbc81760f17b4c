/*
 * Inherits IGenericRepository over Calculator unchanged; CalculatorRepository implements it with
 * base behaviour.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL;

public interface ICalculatorRepository : IGenericRepository<Calculator>
{
}
