using System;

namespace Gml.Launcher.Core.Exceptions;

/// <summary>
/// Сервис не передан и не зарегистрирован в Splat.
/// </summary>
public class ServiceNotFoundException(Type serviceType)
    : Exception($"Service {serviceType.FullName} is not registered");
