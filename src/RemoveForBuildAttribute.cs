/*
 * Attribute for classes only, carrying a DestroyGameObject flag that defaults to false.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class)]
public class RemoveForBuildAttribute : Attribute {

	public bool DestroyGameObject = false;

}
