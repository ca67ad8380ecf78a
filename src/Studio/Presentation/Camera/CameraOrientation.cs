namespace Studio.Presentation.Camera
{
	public enum CameraOrientation
	{
		/// <summary>
		/// Explicit values; changing them would alter any stored orientation numbers.
		/// </summary>
		Free = 0,
		Left = 1,
		Right = 2,
		Top = 3,
		Bottom = 4,
		Front = 5,
		Back = 6,
		Orthogonal = 7,

		// Names the 018 viewports use for the same views: the free perspective camera (Perspective,
		// ISO, Default), the rear view, and the six fixed ortho views of the build mode.
		Perspective = Free,
		ISO = Free,
		Default = Free,
		Rear = Back,
		EditOrtho_Front = Front,
		EditOrtho_Back = Back,
		EditOrtho_Left = Left,
		EditOrtho_Right = Right,
		EditOrtho_Up = Top,
		EditOrtho_Down = Bottom
	}
}
