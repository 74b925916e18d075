# Makes the Jet 4.0 file ChargeInfo that Access (ConfigData.2.cs) opens, from the SQL in ChargeInfo.sql,
# with the provider and database password of Access.connectionString. Windows only: the build runs it
# in 32-bit PowerShell, because the Jet provider is 32-bit only.
param([string]$Sql, [string]$Code, [string]$Out)
$password = [regex]::Match((Get-Content $Code -Raw), 'Database Password=([^";]*)').Groups[1].Value
$catalog = New-Object -ComObject ADOX.Catalog
$catalog.Create("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=$Out;Jet OLEDB:Database Password=$password") | Out-Null
$connection = $catalog.ActiveConnection
foreach ($statement in ((Get-Content $Sql -Raw) -split ';')) {
    if ($statement.Trim()) { $connection.Execute($statement) | Out-Null }
}
$connection.Close()
