/*
 * Property attribute that stores the enum Type given to its constructor.
 */
using System;
using UnityEngine;

public class EnumBitMaskAttribute : PropertyAttribute {
	public Type EnumType;
	
	public EnumBitMaskAttribute(Type enumType) {
		EnumType = enumType;
	}
}
