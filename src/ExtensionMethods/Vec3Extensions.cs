using UnityEngine;

namespace ExtensionMethods {
    public static class Vec3Extensions {
        // Transforms a vector3 into a vector3 with only the x and z axis
        public static Vector3 XZ_vec3(this Vector3 vector)
        {
            // Drops the height, so (1, 2, 3) becomes (1, 0, 3).
            return new Vector3(vector.x, 0, vector.z);
        }
        
        // Transforms a vector3 into a vector2 with the x and z axis values
        public static Vector2 XZ_vec2(this Vector3 vector)
        {
            // The z value moves into the result's y slot, so (1, 2, 3) becomes (1, 3).
            return new Vector2(vector.x, vector.z);
        }
    }
}
