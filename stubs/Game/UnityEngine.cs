/*
 * Stand-in for the engine's value types that the mod and the game stand-in use, not the engine.
 */
namespace UnityEngine;

public record struct Vector2(float x, float y);

public record struct Rect(float x, float y, float width, float height);
