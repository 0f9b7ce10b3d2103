/*
 * Each fact builds a new scene with a camera carrying Usuario and manager, then calls manager's
 * helpers and Usuario.Nuevo directly, with no player or service.
 */
using UnityEngine;
using Xunit;

// The rules that the jobs rest on, through the app's own code.
public class Reglas
{
	static manager Manager()
	{
		EngineLoop.NewScene();
		GameObject camara = new GameObject("Main Camera");
		camara.AddComponent<Camera>();
		camara.AddComponent<Usuario>();
		return camara.AddComponent<manager>();
	}

	[Fact]
	public void CodificaYDecodificaUTF8()
	{
		manager m = Manager();
		Assert.Equal("Jos\\u00e9 \\u00d1u", m.encodeUTF8("José Ñu"));
		Assert.Equal("José Ñu", m.decodeUTF8(m.encodeUTF8("José Ñu")));
	}

	[Fact]
	public void ParseUrlEscapaLoQueRompeLaDireccion()
	{
		// Braces, quotes, < and >, apostrophes and the space come out percent-encoded, while @ and
		// : stay as they are.
		Assert.Equal("%7B%22@where%22:%22id%3E%27a%20b%27%3C%22%7D", Manager().parseUrl("{\"@where\":\"id>'a b'<\"}"));
	}

	[Fact]
	public void ValidaCorreos()
	{
		manager m = Manager();
		Assert.True(m.isValidEmail("ana.p-1@x.com.mx"));
		Assert.False(m.isValidEmail("ana@x"));
		Assert.False(m.isValidEmail("ana..p@x.com"));
		Assert.False(m.isValidEmail("ana@@x.com"));
	}

	[Fact]
	public void UsuarioNuevoConNulos()
	{
		Usuario u = Manager().usuario;
		// JSON nulls must give an empty string for email and 0 or false for numbers and flags, and
		// the quoted "3" must read as the number 3.
		u.Nuevo(new JSONObject("[{\"id\":\"3\",\"email\":null,\"nombre\":\"Ana\",\"fechaNac\":null,\"password\":null,\"telefono\":null,\"genero\":null,\"puntos\":null,\"verificado\":\"1\",\"fecha_registro\":null}]"));
		Assert.Equal(3, u.id);
		Assert.Equal("", u.email);
		Assert.Equal(0, u.telefono);
		Assert.False(u.genero);
		Assert.Equal(1, u.verificado);
	}
}
