/*
 * Holds one user record on a component and fills it either from ten explicit values or from a JSON
 * array returned by the service. The JSON overload reads every field as a string, replaces a null
 * field with 0, false or an empty string, converts the rest and passes them to the positional
 * overload.
 */
using UnityEngine;

public class Usuario : MonoBehaviour
{
    public int id;
    public string email;
    public string nombre;
    public string fechaNac;
    public string password;
    public long telefono;
    public bool genero;
    public int puntos;
    public int verificado;
    public string fechaRegistro;

    public void Nuevo(
         int id,
        string email,
         string nombre,
         string fechaNac,
         string password,
         long telefono,
         bool genero,
         int puntos,
         int verificado,
         string fechaRegistro
        )
    {
        this.id = id;
        this.email = email;
        this.nombre = nombre;
        this.fechaNac = fechaNac;
        this.password = password;
        this.telefono = telefono;
        this.genero = genero;
        this.puntos = puntos;
        this.verificado = verificado;
        this.fechaRegistro = fechaRegistro;
    }

    /// <summary>
    /// Each element of the list overwrites all ten fields, so with several records the last one
    /// wins; a null JSON value or an empty list leaves the previous values untouched.
    /// </summary>
    public void Nuevo(JSONObject json)
    {
        if (!json.IsNull)
        {
            foreach (JSONObject jsonRegistros in json.list)
            {
                Nuevo
                    (
                        jsonRegistros.GetField("id").IsNull ? 0 : int.Parse(jsonRegistros.GetField("id").str),
                        jsonRegistros.GetField("email").IsNull ? string.Empty : jsonRegistros.GetField("email").str,
                        jsonRegistros.GetField("nombre").IsNull ? string.Empty : jsonRegistros.GetField("nombre").str,
                        jsonRegistros.GetField("fechaNac").IsNull ? string.Empty : jsonRegistros.GetField("fechaNac").str,
                        jsonRegistros.GetField("password").IsNull ? string.Empty : jsonRegistros.GetField("password").str,
                        jsonRegistros.GetField("telefono").IsNull ? 0 : long.Parse(jsonRegistros.GetField("telefono").str),
                        jsonRegistros.GetField("genero").IsNull ? false : jsonRegistros.GetField("genero").str == "1" ,
                        jsonRegistros.GetField("puntos").IsNull ? 0 : int.Parse(jsonRegistros.GetField("puntos").str),
                        jsonRegistros.GetField("verificado").IsNull ? 0 : int.Parse(jsonRegistros.GetField("verificado").str),
                        jsonRegistros.GetField("fecha_registro").IsNull ? string.Empty : jsonRegistros.GetField("fecha_registro").str
                    );
            }
        }
    }
}
